#!/bin/bash
# Runs the example with every stand-in: a SoftHSM2 token placed in example/run as the eps2003 driver,
# one reader whose HS2003 probe answers (SCARD_STUB_READERS), and the web API server.
set -e
cd "$(dirname "$0")"
dotnet build -v q -nologo
../stubs/softhsm-token.sh run 'C:\Windows\System32\eps2003csp11v2.dll' eps2003csp11v2.dll
cd run
export SOFTHSM2_CONF=$PWD/softhsm2.conf SCARD_STUB_READERS=${SCARD_STUB_READERS-"HS2003 Reader 0=HS2003 FIPS 140-2 Level 3"}
../../stubs/with-stand-ins.sh mono ../bin/Debug/net48/Example.exe
