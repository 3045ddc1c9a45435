-- Stand-in for the host PDM database: the tables and fields the add-in reads and writes, on PostgreSQL 15.
-- Text columns are citext so that compares are case-insensitive as on SQL Server, and the operator +
-- joins strings as SQL Server's does (the add-in's SQL writes FILE_DIRECTORY + FILE_NAME).
-- Names are unquoted: the add-in's upper-case names fold to these.

CREATE EXTENSION IF NOT EXISTS citext;

CREATE FUNCTION text_plus(text, text) RETURNS text
    LANGUAGE sql IMMUTABLE STRICT AS 'SELECT $1 || $2';
CREATE FUNCTION citext_plus(citext, citext) RETURNS citext
    LANGUAGE sql IMMUTABLE STRICT AS 'SELECT ($1::text || $2::text)::citext';

CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = text_plus);
CREATE OPERATOR + (LEFTARG = citext, RIGHTARG = citext, FUNCTION = citext_plus);

CREATE TABLE documents (
    uid bigserial PRIMARY KEY,
    id citext,
    file_name citext,
    file_directory citext,
    state citext,
    revision citext,
    description citext,
    check_out_by citext,
    creation_date timestamp NOT NULL,
    parent_uid bigint,
    pcba_number citext,
    pcb_number citext,
    schematic_number citext,
    legacy_pcba_number citext,
    legacy_pcb_number citext,
    legacy_schematic_number citext
);

CREATE TABLE revisions (
    doc_uid bigint NOT NULL,
    revision citext,
    approved_by citext,
    approval_date timestamp
);

CREATE TABLE dbw_attachments (
    doc_uid bigint NOT NULL,
    file_directory citext,
    file_name citext,
    revision citext
);
