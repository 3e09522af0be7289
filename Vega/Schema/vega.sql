-- Schéma de la base Vega (PostgreSQL) : les tables que lisent et écrivent les parties du produit.
-- Se charge plusieurs fois sans erreur.

CREATE TABLE IF NOT EXISTS internaldatas (
    data_name VARCHAR(255) NOT NULL PRIMARY KEY,
    data_value VARCHAR(255) NOT NULL
);

CREATE TABLE IF NOT EXISTS tableversion (
    nomtable VARCHAR(255) NOT NULL PRIMARY KEY,
    version NUMERIC NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS magasin (
    no_magasin VARCHAR(20) NOT NULL PRIMARY KEY,
    nom VARCHAR(100) NOT NULL DEFAULT '',
    quarantaine INTEGER NOT NULL DEFAULT 0
);
