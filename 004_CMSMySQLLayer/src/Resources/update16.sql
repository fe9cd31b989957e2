-- Clients, with Disabled, already exists by this version (base schema and steps 2, 3, 10 and 30
-- change it), so there is nothing left to create here.
DO 0;
