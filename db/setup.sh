#!/usr/bin/env bash
# Starts the local PostgreSQL and creates the role and database that the configuration files
# (tests/App.config, example/App.config) name, if they are absent.
set -euo pipefail

if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi

version=$(ls /usr/lib/postgresql | sort -V | tail -n 1)
if ! pg_lsclusters -h | grep -q "^$version main "; then
  pg_createcluster "$version" main
fi
if ! pg_lsclusters -h | grep -q "^$version main .* online "; then
  pg_ctlcluster "$version" main start
fi

su postgres -c "psql -v ON_ERROR_STOP=1 -q" <<'SQL'
SELECT 'CREATE ROLE velmeren LOGIN PASSWORD ''velmeren'''
 WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'velmeren')\gexec
SELECT 'CREATE DATABASE velmeren OWNER velmeren'
 WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'velmeren')\gexec
SQL
