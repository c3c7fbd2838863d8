#!/bin/bash
# ./start.sh   starts the tray program as a station runs it: PostgreSQL with the program's schema (laid by db.sh
#              only when the database does not exist yet), the tax-service stand-in, a loopback printer sink,
#              then the tray under Mono (inside xvfb-run when there is no display). Ends them when the tray ends.
# EFI_PORT (8090) and PRINTER_PORT (9100) choose the stand-ins' ports on 127.0.0.1; run/ holds the tray's working
# folder (its logs), the stand-ins' logs, the throw-away signing certificate and printer.prn, what the printer got.
set -euo pipefail
cd "$(dirname "$0")"
EFI_PORT=${EFI_PORT:-8090}
PRINTER_PORT=${PRINTER_PORT:-9100}
# The folders the tray writes into by a relative path and does not make: Meals/ (Registracija Obroka's guest lists);
# and the POS's backup folder C:\Intel\, as a station has it: start-up resends the unsent invoices only when it is there.
mkdir -p run/Meals 'run/C:\Intel\'

if pg_lsclusters -h 2>/dev/null | grep -q '^15 *main'; then
  pg_ctlcluster 15 main start 2>/dev/null || true
  for i in $(seq 1 30); do pg_isready -h 127.0.0.1 -p 5432 -q && break; sleep 1; done
fi
export PGPASSWORD=efiscal
sql() { psql -h 127.0.0.1 -U efiscal -d efiscal -qtA -v ON_ERROR_STOP=1 -c "$1"; }
sql "SELECT 1" >/dev/null 2>&1 || bash db.sh

dotnet build src/eFiscalTray.csproj -c Release -nologo -v q
dotnet build stubs/efi/efi.csproj -c Release -nologo -v q

# The settings every ENU (ENU 0) takes unless it has its own: the service's URL, the signing certificate.
sql "UPDATE settings SET value = 'http://127.0.0.1:$EFI_PORT/' WHERE enu = 0 AND key = 'ServiceURL'"
sql "INSERT INTO settings (key, value, type, enu) SELECT 'ServiceURL', 'http://127.0.0.1:$EFI_PORT/', 'ENU', 0
     WHERE NOT EXISTS (SELECT 1 FROM settings WHERE enu = 0 AND key = 'ServiceURL')"
if [ -z "$(sql "SELECT 1 FROM settings WHERE enu = 0 AND key = 'CertificatePath'")" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -keyout run/key.pem -out run/cert.pem -days 3650 -subj /CN=eFiscal 2>/dev/null
  openssl pkcs12 -export -in run/cert.pem -inkey run/key.pem -out run/cert.pfx -passout pass:efiscal \
    -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
  sql "INSERT INTO settings (key, value, type, enu) VALUES ('CertificatePath', '$PWD/run/cert.pfx', 'ENU', 0), ('CertificatePassword', 'efiscal', 'ENU', 0)"
fi
# An ENU's printer left blank is the loopback printer sink.
sql "UPDATE settings SET value = 'Mrežni' WHERE type = 'Stampaci' AND key = 'PrinterType' AND coalesce(value, '') = ''"
sql "UPDATE settings SET value = '127.0.0.1' WHERE type = 'Stampaci' AND key = 'IPAdress' AND coalesce(value, '') = ''"
sql "UPDATE settings SET value = '$PRINTER_PORT' WHERE type = 'Stampaci' AND key = 'TCPPort' AND coalesce(value, '') = ''"
sql "UPDATE settings SET value = '42' WHERE type = 'Stampaci' AND key = 'PaperWidth' AND coalesce(value, '') = ''"

# The tax-service stand-in knows the TCR codes registered so far.
mono stubs/efi/bin/Release/net48/efi.exe 127.0.0.1 "$EFI_PORT" $(sql "SELECT code FROM enus WHERE coalesce(code, '') <> ''") >run/efi.log 2>&1 &
efi=$!
python3 stubs/printer-sink.py 127.0.0.1 "$PRINTER_PORT" run/printer.prn >run/printer.log 2>&1 &
sink=$!
trap 'kill $efi $sink 2>/dev/null || true' EXIT

cd run
tray="mono ../src/bin/Release/net48/eFiscalTray.exe"
if [ -z "${DISPLAY:-}" ]; then xvfb-run -a $tray; else $tray; fi
