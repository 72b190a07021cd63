/*
 * Stand-in for NSQ's nsqlookupd and nsqd, paired with stubs/NsqSharp, on 127.0.0.1:4161: /pub,
 * /lookup, and /get, which hands a channel's message out until /fin finishes or /req returns it.
 */
const http = require('http');
const port = 4161;
const topics = {};
const inFlight = {};
let nextId = 1;

http.createServer((req, res) => {
  const url = new URL(req.url, 'http://localhost');
  const q = Object.fromEntries(url.searchParams);
  const chunks = [];
  req.on('data', (c) => chunks.push(c));
  req.on('end', () => {
    const t = topics[q.topic] || (topics[q.topic] = { pending: [], channels: {} });
    const queues = Object.values(t.channels);
    const m = inFlight[q.id];
    if (url.pathname === '/pub') {
      for (const queue of queues.length ? queues : [t.pending]) {
        queue.push({ id: nextId++, body: Buffer.concat(chunks), attempts: 0, queue });
      }
    } else if (url.pathname === '/lookup') {
      return res.end(JSON.stringify({ producers: [{ broadcast_address: '127.0.0.1', http_port: port }] }));
    } else if (url.pathname === '/get') {
      // The first channel takes the messages published before any channel existed.
      const next = (t.channels[q.channel] ||= queues.length ? [] : t.pending).shift();
      if (!next) {
        res.statusCode = 204;
        return res.end();
      }
      inFlight[next.id] = next;
      res.setHeader('X-Id', next.id);
      res.setHeader('X-Attempts', ++next.attempts);
      return res.end(next.body);
    } else if (m && (url.pathname === '/fin' || url.pathname === '/req')) {
      delete inFlight[q.id];
      if (url.pathname === '/req') m.queue.push(m);
    } else {
      res.statusCode = 404;
    }
    res.end();
  });
}).listen(port, '127.0.0.1');
