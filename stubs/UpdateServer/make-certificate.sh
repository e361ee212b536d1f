#!/usr/bin/env bash
# Stand-in for the installer's certificate: makes FILE, a self-signed certificate.p12 for localhost with the password
# CertificateManager opens it with. Mono imports a .p12 only with the legacy encryption, and its TLS fails with a key
# whose private exponent or CRT values are shorter than full length, so such keys are made again.
set -euo pipefail
file="$1"
tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
until openssl rsa -in "$tmp/key.pem" -traditional 2>/dev/null | openssl asn1parse 2>/dev/null \
	| awk -F: '/INTEGER/ { l[++i] = length($NF) } END { ok = i == 9 && l[4] == l[2]; for (j = 5; j <= 9; j++) ok = ok && 2 * l[j] == l[2]; exit !ok }'; do
	openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext subjectAltName=DNS:localhost,IP:127.0.0.1 \
		-keyout "$tmp/key.pem" -out "$tmp/cert.pem" 2>/dev/null
done
openssl pkcs12 -export -in "$tmp/cert.pem" -inkey "$tmp/key.pem" -out "$file" -passout 'pass:<certificate-password>' \
	-certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
