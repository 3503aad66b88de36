#!/bin/sh
# Makes a sample certificate store for the crypto plugin stand-in (selderio-plugin.c) in the
# folder given, unless it is there already. A test CA issues every certificate; keys are EC P-256.
# Containers and the sample portal clients (portal-data.json) they belong to:
#   org-nopin           organisation (SNILS 11223344595, OGRN 1027700132195), no PIN
#   org-pin             the same organisation, PIN 1234
#   Rutoken_0/org-token the same organisation on a hardware token in reader Rutoken_0, PIN 1234
#   ip-nopin            individual entrepreneur (SNILS 22334455667, OGRNIP 304500116000157), no PIN
#   person-expired      the organisation's director as a person (SNILS only), expired in 2021
set -e
store=$1
[ -n "$store" ] || { echo "usage: $0 STORE_FOLDER" >&2; exit 2; }
[ -d "$store" ] && exit 0
ca=$(mktemp -d)
trap 'rm -rf "$ca"' EXIT
mkdir -p "$ca/new"
touch "$ca/index.txt"
cat > "$ca/ca.cnf" <<EOF
oid_section = oids
[oids]
INNLE = 1.2.643.100.4
[req]
distinguished_name = dn
[dn]
[ca]
default_ca = test_ca
[test_ca]
dir = $ca
database = $ca/index.txt
new_certs_dir = $ca/new
certificate = $ca/ca.pem
private_key = $ca/ca.key
rand_serial = yes
default_md = sha256
policy = any_name
unique_subject = no
[any_name]
commonName = supplied
EOF
openssl req -x509 -new -newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes -days 3650 -utf8 \
    -subj "/CN=Тестовый УЦ/O=Тестовый УЦ" -keyout "$ca/ca.key" -out "$ca/ca.pem" 2>/dev/null

# container FOLDER PIN START END SUBJECT: the PIN may be empty (no PIN).
container() {
    mkdir -p "$store/$1"
    if [ -n "$2" ]; then
        openssl genpkey -algorithm EC -pkeyopt ec_paramgen_curve:P-256 -aes-256-cbc -pass "pass:$2" -out "$store/$1/key.pem"
    else
        openssl genpkey -algorithm EC -pkeyopt ec_paramgen_curve:P-256 -out "$store/$1/key.pem"
    fi
    openssl req -new -config "$ca/ca.cnf" -utf8 -key "$store/$1/key.pem" -passin "pass:$2" -subj "$5" -out "$ca/req.pem"
    openssl ca -batch -config "$ca/ca.cnf" -utf8 -preserveDN -notext -startdate "$3" -enddate "$4" \
        -in "$ca/req.pem" -out "$store/$1/certificate.pem" 2>/dev/null
}

org="/1.2.643.100.3=11223344595/1.2.643.100.1=1027700132195/1.2.643.100.4=7701234567"
director="/SN=Иванов/GN=Иван Иванович/title=Генеральный директор"
container org-nopin "" 20250101000000Z 20351231000000Z "$org$director/CN=ООО \"Ромашка\""
container org-pin 1234 20250101000000Z 20351231000000Z "$org$director/CN=ООО \"Ромашка\""
container Rutoken_0/org-token 1234 20250101000000Z 20351231000000Z "$org$director/CN=ООО \"Ромашка\""
container ip-nopin "" 20250101000000Z 20351231000000Z \
    "/1.2.643.100.3=22334455667/1.2.643.100.5=304500116000157/1.2.643.3.131.1.1=500100732259/SN=Сидоров/GN=Пётр Петрович/CN=ИП Сидоров Пётр Петрович"
container person-expired "" 20200101000000Z 20210101000000Z \
    "/1.2.643.100.3=11223344595/1.2.643.3.131.1.1=770123456789$director/CN=Иванов Иван Иванович"
