#!/bin/bash
# Installs what the build and the tests need when it is missing: Mono (net48 programs run under it),
# Mono's FastCGI ASP.NET server and nginx (the web host; Debian's xsp4 does not start under this
# Mono), aiosmtpd (an SMTP server for tries), gcc (builds stubs/kernel32) and Xvfb (a display for the
# WinForms message boxes).
set -e
missing=""
command -v mono >/dev/null 2>&1 || missing="$missing mono-complete"
command -v fastcgi-mono-server4 >/dev/null 2>&1 || missing="$missing mono-fastcgi-server4"
[ -x /usr/sbin/nginx ] || missing="$missing nginx-light"
python3 -c "import aiosmtpd" >/dev/null 2>&1 || [ -e /usr/lib/python3/dist-packages/aiosmtpd ] || missing="$missing python3-aiosmtpd"
command -v gcc >/dev/null 2>&1 || missing="$missing gcc"
command -v Xvfb >/dev/null 2>&1 || missing="$missing xvfb"
if [ -n "$missing" ]; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
