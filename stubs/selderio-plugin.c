/* Stand-in for the crypto plugin selderio-plugin.dll (a crypto provider holding certificate
 * containers and smart-card readers), built into libselderio-plugin.so, which Mono loads for
 * "selderio-plugin.dll". Only the exports that PluginUtils calls. Each takes one UTF-8 JSON string
 * and returns a fresh malloc'd UTF-8 string, which the caller frees.
 *
 * The store is the folder named by SELDERIO_STORE. Each container is a folder holding
 * certificate.pem and key.pem, the key encrypted with the container's PIN where it has one.
 * A container inside a reader's folder (STORE/READER/CONTAINER) is hardware.
 *
 * Debian's OpenSSL has no GOST algorithms: SHA-256 stands for GOST R 34.11-2012 256
 * (1.2.643.7.1.1.2.2) and the keys are RSA or EC keys instead of GOST ones. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <cjson/cJSON.h>
#include <openssl/err.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/x509.h>

#define GOST_HASH_256 "1.2.643.7.1.1.2.2"

typedef struct
{
    char dir[1024];
    char container[256];
    char reader[256];
    X509 *cert;
} container_t;

/* Called for every container; a non-zero return stops the walk. */
typedef int (*visit_fn)(container_t *c, void *ctx);

static char *reply(const char *text)
{
    return strdup(text ? text : "");
}

static char *reply_json(cJSON *json)
{
    char *text = cJSON_PrintUnformatted(json);
    cJSON_Delete(json);
    return text;
}

static const char *param_string(cJSON *json, const char *name)
{
    const char *value = cJSON_GetStringValue(cJSON_GetObjectItemCaseSensitive(json, name));
    return value ? value : "";
}

static char *base64(const unsigned char *data, int len)
{
    char *out = malloc(4 * ((len + 2) / 3) + 1);
    EVP_EncodeBlock((unsigned char *)out, data, len);
    return out;
}

static unsigned char *unbase64(const char *text, int *len)
{
    size_t n = strlen(text);
    unsigned char *out = malloc(3 * (n / 4) + 3);
    *len = EVP_DecodeBlock(out, (const unsigned char *)text, (int)n);
    if (*len < 0 || n % 4 != 0)
    {
        free(out);
        return NULL;
    }
    /* EVP_DecodeBlock counts the padding as zero bytes. */
    while (n > 0 && text[--n] == '=')
        (*len)--;
    return out;
}

static X509 *read_certificate(const char *dir)
{
    char path[1100];
    snprintf(path, sizeof(path), "%s/certificate.pem", dir);
    FILE *f = fopen(path, "r");
    if (!f)
        return NULL;
    X509 *cert = PEM_read_X509(f, NULL, NULL, NULL);
    fclose(f);
    return cert;
}

static int visit_folder(const char *dir, const char *reader, visit_fn fn, void *ctx)
{
    DIR *d = opendir(dir);
    struct dirent *e;
    int stop = 0;
    while (d && !stop && (e = readdir(d)) != NULL)
    {
        if (e->d_name[0] == '.')
            continue;
        container_t c;
        snprintf(c.dir, sizeof(c.dir), "%s/%s", dir, e->d_name);
        c.cert = read_certificate(c.dir);
        if (c.cert)
        {
            snprintf(c.container, sizeof(c.container), "%s", e->d_name);
            snprintf(c.reader, sizeof(c.reader), "%s", reader ? reader : "");
            stop = fn(&c, ctx);
            X509_free(c.cert);
        }
        else if (!reader)
        {
            /* A folder without a certificate is a reader holding hardware containers. */
            stop = visit_folder(c.dir, e->d_name, fn, ctx);
        }
    }
    if (d)
        closedir(d);
    return stop;
}

static void walk_store(visit_fn fn, void *ctx)
{
    const char *store = getenv("SELDERIO_STORE");
    if (store)
        visit_folder(store, NULL, fn, ctx);
}

static void thumbprint(X509 *cert, char hex[41])
{
    unsigned char md[EVP_MAX_MD_SIZE];
    unsigned int len = 0;
    X509_digest(cert, EVP_sha1(), md, &len);
    for (unsigned int i = 0; i < len; i++)
        sprintf(hex + 2 * i, "%02X", md[i]);
    hex[2 * len] = 0;
}

static char *iso_time(const ASN1_TIME *t, char buf[32])
{
    struct tm tm;
    ASN1_TIME_to_tm(t, &tm);
    strftime(buf, 32, "%Y-%m-%dT%H:%M:%SZ", &tm);
    return buf;
}

/* An object of attribute -> value, named by short name, or by OID when numeric is set. */
static cJSON *name_object(const X509_NAME *name, int numeric)
{
    cJSON *obj = cJSON_CreateObject();
    for (int i = 0; i < X509_NAME_entry_count(name); i++)
    {
        const X509_NAME_ENTRY *entry = X509_NAME_get_entry(name, i);
        const ASN1_OBJECT *oid = X509_NAME_ENTRY_get_object(entry);
        char key[128];
        unsigned char *value = NULL;
        OBJ_obj2txt(key, sizeof(key), oid, 1);
        if (!numeric && OBJ_obj2nid(oid) != NID_undef)
            snprintf(key, sizeof(key), "%s", OBJ_nid2sn(OBJ_obj2nid(oid)));
        if (ASN1_STRING_to_UTF8(&value, X509_NAME_ENTRY_get_data(entry)) >= 0)
        {
            cJSON_AddStringToObject(obj, key, (char *)value);
            OPENSSL_free(value);
        }
    }
    return obj;
}

static cJSON *describe(container_t *c)
{
    cJSON *obj = cJSON_CreateObject();
    char text[64];
    thumbprint(c->cert, text);
    cJSON_AddStringToObject(obj, "thumbprint", text);
    BIGNUM *serial = ASN1_INTEGER_to_BN(X509_get0_serialNumber(c->cert), NULL);
    char *serial_hex = BN_bn2hex(serial);
    cJSON_AddStringToObject(obj, "serial", serial_hex);
    OPENSSL_free(serial_hex);
    BN_free(serial);
    cJSON_AddItemToObject(obj, "subject", name_object(X509_get_subject_name(c->cert), 0));
    cJSON_AddItemToObject(obj, "raw_subject", name_object(X509_get_subject_name(c->cert), 1));
    cJSON_AddItemToObject(obj, "issuer", name_object(X509_get_issuer_name(c->cert), 0));
    cJSON_AddStringToObject(obj, "validFrom", iso_time(X509_get0_notBefore(c->cert), text));
    cJSON_AddStringToObject(obj, "validTo", iso_time(X509_get0_notAfter(c->cert), text));
    cJSON_AddStringToObject(obj, "container", c->container);
    cJSON_AddStringToObject(obj, "hardware", c->reader[0] ? "true" : "false");
    cJSON_AddStringToObject(obj, "reader", c->reader);
    return obj;
}

/* Whether the subject attribute with the given OID is wanted; a missing one counts as "". */
static int subject_matches(X509 *cert, const char *oid, const char *wanted)
{
    cJSON *raw = name_object(X509_get_subject_name(cert), 1);
    int match = strcmp(param_string(raw, oid), wanted) == 0;
    cJSON_Delete(raw);
    return match;
}

typedef struct
{
    const char *snils, *ogrn, *ogrnip;
    cJSON *result;
} list_ctx;

static int list_visit(container_t *c, void *p)
{
    list_ctx *ctx = p;
    if (subject_matches(c->cert, "1.2.643.100.3", ctx->snils)
        && (!ctx->ogrn[0] || subject_matches(c->cert, "1.2.643.100.1", ctx->ogrn))
        && (!ctx->ogrnip[0] || subject_matches(c->cert, "1.2.643.100.5", ctx->ogrnip)))
    {
        cJSON *cert = describe(c);
        cJSON_AddItemToObject(ctx->result, param_string(cert, "thumbprint"), cert);
    }
    return 0;
}

char *CertificatesList(const char *param)
{
    cJSON *json = cJSON_Parse(param);
    if (!json)
        return reply("");
    list_ctx ctx = { param_string(json, "snils"), param_string(json, "ogrn"), param_string(json, "ogrnip"),
                     cJSON_CreateObject() };
    walk_store(list_visit, &ctx);
    cJSON_Delete(json);
    return reply_json(ctx.result);
}

typedef struct
{
    const char *thumbprint;
    container_t found;
} find_ctx;

static int find_visit(container_t *c, void *p)
{
    find_ctx *ctx = p;
    char hex[41];
    thumbprint(c->cert, hex);
    if (strcasecmp(hex, ctx->thumbprint) != 0)
        return 0;
    ctx->found = *c;
    X509_up_ref(c->cert);
    return 1;
}

/* The container whose certificate has the request's thumbprint; found.cert is NULL otherwise. */
static cJSON *find_container(const char *param, container_t *found)
{
    cJSON *json = cJSON_Parse(param);
    find_ctx ctx = { param_string(json, "thumbprint"), { .cert = NULL } };
    if (json)
        walk_store(find_visit, &ctx);
    *found = ctx.found;
    return json;
}

char *FindCertificate(const char *param)
{
    container_t c;
    cJSON_Delete(find_container(param, &c));
    if (!c.cert)
        return reply("");
    char *result = reply_json(describe(&c));
    X509_free(c.cert);
    return result;
}

char *CertificateToBase64(const char *param)
{
    container_t c;
    cJSON_Delete(find_container(param, &c));
    if (!c.cert)
        return reply("");
    unsigned char *der = NULL;
    int len = i2d_X509(c.cert, &der);
    char *result = base64(der, len);
    OPENSSL_free(der);
    X509_free(c.cert);
    return result;
}

static int pin_callback(char *buf, int size, int rwflag, void *pin)
{
    int len = (int)strlen(pin);
    if (len > size)
        len = size;
    memcpy(buf, pin, len);
    return len;
}

/* The container's private key opened with the PIN, or NULL when it does not open. */
static EVP_PKEY *open_key(container_t *c, const char *pin)
{
    char path[1100];
    snprintf(path, sizeof(path), "%s/key.pem", c->dir);
    FILE *f = fopen(path, "r");
    if (!f)
        return NULL;
    EVP_PKEY *key = PEM_read_PrivateKey(f, NULL, pin_callback, (void *)pin);
    fclose(f);
    if (key && X509_check_private_key(c->cert, key) != 1)
    {
        EVP_PKEY_free(key);
        key = NULL;
    }
    ERR_clear_error();
    return key;
}

char *TryWithoutPin(const char *param)
{
    container_t c;
    cJSON_Delete(find_container(param, &c));
    EVP_PKEY *key = c.cert ? open_key(&c, "") : NULL;
    cJSON *result = cJSON_CreateObject();
    cJSON_AddStringToObject(result, "valid", key ? "true" : "false");
    EVP_PKEY_free(key);
    X509_free(c.cert);
    return reply_json(result);
}

char *ComputeHash(const char *param)
{
    cJSON *json = cJSON_Parse(param);
    int len = 0;
    unsigned char *data = unbase64(param_string(json, "data"), &len);
    char *result = NULL;
    if (data && strcmp(param_string(json, "algorithm"), GOST_HASH_256) == 0)
    {
        unsigned char md[EVP_MAX_MD_SIZE];
        unsigned int md_len = 0;
        EVP_Digest(data, len, md, &md_len, EVP_sha256(), NULL);
        result = base64(md, (int)md_len);
    }
    free(data);
    cJSON_Delete(json);
    return result ? result : reply("");
}

/* The base64 signature of a base64 digest, or NULL when the digest is not one. */
static char *sign_digest(EVP_PKEY *key, const char *hash)
{
    int len = 0;
    unsigned char *digest = unbase64(hash, &len);
    EVP_PKEY_CTX *ctx = EVP_PKEY_CTX_new(key, NULL);
    size_t sig_len = EVP_PKEY_get_size(key);
    unsigned char *sig = malloc(sig_len);
    char *result = NULL;
    if (digest && EVP_PKEY_sign_init(ctx) > 0 && EVP_PKEY_CTX_set_signature_md(ctx, EVP_sha256()) > 0
        && EVP_PKEY_sign(ctx, sig, &sig_len, digest, len) > 0)
        result = base64(sig, (int)sig_len);
    free(sig);
    free(digest);
    EVP_PKEY_CTX_free(ctx);
    return result;
}

/* Opens the request's container with its "pin"; the caller frees the key and the JSON. */
static EVP_PKEY *open_request_key(const char *param, cJSON **json)
{
    container_t c;
    *json = find_container(param, &c);
    EVP_PKEY *key = c.cert ? open_key(&c, param_string(*json, "pin")) : NULL;
    X509_free(c.cert);
    return key;
}

char *SignHash(const char *param)
{
    cJSON *json;
    EVP_PKEY *key = open_request_key(param, &json);
    char *result = key ? sign_digest(key, param_string(json, "hash")) : NULL;
    EVP_PKEY_free(key);
    cJSON_Delete(json);
    return result ? result : reply("");
}

char *SignHashArray(const char *param)
{
    cJSON *json;
    EVP_PKEY *key = open_request_key(param, &json);
    if (!key)
    {
        cJSON_Delete(json);
        return reply("");
    }
    cJSON *signatures = cJSON_CreateArray();
    cJSON *item;
    cJSON_ArrayForEach(item, cJSON_GetObjectItemCaseSensitive(json, "hashes"))
    {
        char *sig = sign_digest(key, param_string(item, "hash"));
        if (!sig)
            continue;
        cJSON *entry = cJSON_CreateObject();
        cJSON_AddStringToObject(entry, "id", param_string(item, "id"));
        cJSON_AddStringToObject(entry, "sig", sig);
        cJSON_AddItemToArray(signatures, entry);
        free(sig);
    }
    EVP_PKEY_free(key);
    cJSON_Delete(json);
    cJSON *result = cJSON_CreateObject();
    cJSON_AddItemToObject(result, "signatures", signatures);
    return reply_json(result);
}
