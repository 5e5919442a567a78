#!/bin/bash
# ./start.sh test: builds and runs the tests; ./start.sh: starts the program (README.md)
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
if ! dpkg -s mono-complete mono-fastcgi-server4 nginx postgresql > /dev/null 2>&1; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mono-fastcgi-server4 nginx postgresql
fi
pg_isready -q || { rm -f /run/postgresql/.s.PGSQL.5432* /var/lib/postgresql/15/main/postmaster.pid; pg_ctlcluster 15 main start; }
runuser -u postgres -- psql -qc "CREATE ROLE ixlelin LOGIN PASSWORD 'ixlelin'" 2> /dev/null || true
mkdb() { runuser -u postgres -- createdb -O ixlelin $1 && PGPASSWORD=ixlelin psql -qh 127.0.0.1 -U ixlelin -d $1 -f src/schema.sql; }
if [ "$1" = test ]; then
	runuser -u postgres -- dropdb --if-exists ixlelin_test
	mkdb ixlelin_test
	dotnet test tests
	exit
fi
mkdb ixlelin 2> /dev/null || true
dotnet build src
cat > /etc/nginx/conf.d/ixlelin.conf <<EOT
server {
	listen 127.0.0.1:8080;
	root $PWD/web;
	location / {
		include /etc/nginx/fastcgi_params;
		fastcgi_param PATH_INFO "";
		fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
		fastcgi_pass 127.0.0.1:9000;
	}
}
EOT
nginx -s reload 2> /dev/null || nginx
exec fastcgi-mono-server4 /applications=/:$PWD/web /socket=tcp:127.0.0.1:9000
