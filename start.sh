#!/usr/bin/env bash
# Builds the service and starts it on this machine: MariaDB with the schema, the SMTP stand-in, the FastCGI host and nginx.
set -e
cd "$(dirname "$0")"
root=$PWD/src/VisualInsight
run=/tmp/visualinsight
mkdir -p $run/files
dotnet build src/VisualInsight -nologo -v q
service mariadb start
if mysql -uroot -e "CREATE DATABASE visualinsight" 2>/dev/null; then
	mysql -uroot visualinsight < $root/App_Data/schema.sql
fi
mysql -uroot -e "CREATE USER IF NOT EXISTS visualinsight@localhost IDENTIFIED BY 'visualinsight'; GRANT ALL ON visualinsight.* TO visualinsight@localhost"
pkill -f "aiosmtpd|fastcgi-mono-server4|nginx: master process nginx -p $run" && sleep 1 || true
PYTHONUNBUFFERED=1 nohup aiosmtpd -n -l 127.0.0.1:2525 > $run/mail.log 2>&1 &
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:$root /socket=tcp:127.0.0.1:9000 > $run/fastcgi.log 2>&1 &
cat > $run/nginx.conf <<CONF
pid nginx.pid;
error_log error.log;
events {}
http {
	access_log off;
	server {
		listen 127.0.0.1:8080;
		root $root;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param PATH_INFO "";
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_pass 127.0.0.1:9000;
		}
	}
}
CONF
nginx -p $run -c nginx.conf
curl -s --retry 60 --retry-connrefused --retry-delay 1 -d method=GetProjectTemplates -d data={} http://127.0.0.1:8080/service.aspx > /dev/null
echo "VisualInsight serves http://127.0.0.1:8080/service.aspx"
