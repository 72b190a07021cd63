-- Divisions with their detection settings, incidents, and the similar pairs the detector stores.
CREATE TABLE divisions (
    id serial PRIMARY KEY,
    duplicate_detection boolean,
    duplicate_detection_location_proximity integer, -- metres
    duplicate_detection_time_frame integer -- minutes
);

CREATE TABLE incidents (
    id serial PRIMARY KEY,
    division_id integer,
    latitude double precision,
    longitude double precision,
    reported_at timestamp NOT NULL DEFAULT now()
);

CREATE TABLE similar_incidents (
    incident_id integer REFERENCES incidents,
    similar_incident_id integer REFERENCES incidents,
    PRIMARY KEY (incident_id, similar_incident_id)
);
