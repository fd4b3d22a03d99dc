/* Stand-in for the CryptoAPI part of coredll.dll (Windows CE): PROV_RSA_FULL contexts, MD5
 * hashes (CALG_MD5 0x8003), keys derived from a hash (CALG_RC2 0x6602; key = first bytes of the
 * hash, length from dwFlags' upper word, 128 bits when 0), RC2 in CBC mode with a zero IV and
 * PKCS#5 padding on the final block, as the Microsoft providers do. Real MD5/RC2 from OpenSSL's
 * libcrypto. Handles are DWORDs; errors set the Win32 code as errno (SetLastError). */
#define OPENSSL_SUPPRESS_DEPRECATED
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <pthread.h>
#include <openssl/md5.h>
#include <openssl/rc2.h>

#define EXPORT __attribute__((visibility("default")))
typedef int BOOL;
typedef uint32_t DWORD;

#define NTE_BAD_DATA 0x80090005u
#define NTE_BAD_KEY 0x80090003u
#define NTE_BAD_HASH 0x80090002u
#define NTE_BAD_ALGID 0x80090008u
#define NTE_BAD_UID 0x80090001u
#define ERROR_MORE_DATA 234

enum { C_PROV = 1, C_HASH, C_KEY };

typedef struct {
	int kind;
	MD5_CTX md5;
	uint8_t digest[16];
	int finished;
	RC2_KEY rc2;
	uint8_t iv[8];
} cobj;

static cobj *table[256];
static pthread_mutex_t clock_ = PTHREAD_MUTEX_INITIALIZER;

static DWORD add(cobj *o)
{
	pthread_mutex_lock(&clock_);
	for (DWORD i = 1; i < 256; i++)
		if (!table[i]) { table[i] = o; pthread_mutex_unlock(&clock_); return i; }
	pthread_mutex_unlock(&clock_);
	free(o);
	return 0;
}

static cobj *get(DWORD h, int kind) { return h && h < 256 && table[h] && table[h]->kind == kind ? table[h] : NULL; }

static BOOL fail(DWORD code) { errno = (int)code; return 0; }

static BOOL drop(DWORD h, int kind, DWORD code)
{
	cobj *o = get(h, kind);
	if (!o) return fail(code);
	pthread_mutex_lock(&clock_);
	table[h] = NULL;
	pthread_mutex_unlock(&clock_);
	free(o);
	return 1;
}

EXPORT BOOL CryptAcquireContext(DWORD *prov, const char *container, const char *provider, DWORD type, DWORD flags)
{
	(void)container; (void)provider; (void)flags;
	if (type != 1) return fail(0x80090017u); /* NTE_PROV_TYPE_NOT_DEF */
	cobj *o = calloc(1, sizeof *o);
	o->kind = C_PROV;
	*prov = add(o);
	return *prov ? 1 : fail(8);
}

EXPORT BOOL CryptReleaseContext(DWORD prov, DWORD flags) { (void)flags; return drop(prov, C_PROV, NTE_BAD_UID); }

EXPORT BOOL CryptCreateHash(DWORD prov, DWORD alg, DWORD key, DWORD flags, DWORD *hash)
{
	(void)key; (void)flags;
	if (!get(prov, C_PROV)) return fail(NTE_BAD_UID);
	if (alg != 0x8003) return fail(NTE_BAD_ALGID);
	cobj *o = calloc(1, sizeof *o);
	o->kind = C_HASH;
	MD5_Init(&o->md5);
	*hash = add(o);
	return *hash ? 1 : fail(8);
}

EXPORT BOOL CryptHashData(DWORD hash, const uint8_t *data, DWORD len, DWORD flags)
{
	cobj *o = get(hash, C_HASH);
	(void)flags;
	if (!o || o->finished) return fail(NTE_BAD_HASH);
	MD5_Update(&o->md5, data, len);
	return 1;
}

EXPORT BOOL CryptDestroyHash(DWORD hash) { return drop(hash, C_HASH, NTE_BAD_HASH); }

EXPORT BOOL CryptDeriveKey(DWORD prov, DWORD alg, DWORD hash, DWORD flags, DWORD *key)
{
	cobj *h = get(hash, C_HASH);
	if (!get(prov, C_PROV)) return fail(NTE_BAD_UID);
	if (!h) return fail(NTE_BAD_HASH);
	if (alg != 0x6602) return fail(NTE_BAD_ALGID);
	int bits = (int)(flags >> 16);
	if (!bits) bits = 128;
	if (bits < 40 || bits > 128 || bits % 8) return fail(NTE_BAD_DATA);
	if (!h->finished) { MD5_Final(h->digest, &h->md5); h->finished = 1; }
	cobj *o = calloc(1, sizeof *o);
	o->kind = C_KEY;
	RC2_set_key(&o->rc2, bits / 8, h->digest, bits);
	*key = add(o);
	return *key ? 1 : fail(8);
}

EXPORT BOOL CryptDestroyKey(DWORD key) { return drop(key, C_KEY, NTE_BAD_KEY); }

EXPORT BOOL CryptEncrypt(DWORD key, DWORD hash, BOOL final, DWORD flags, uint8_t *data, DWORD *len, DWORD buflen)
{
	cobj *k = get(key, C_KEY);
	(void)hash; (void)flags;
	if (!k) return fail(NTE_BAD_KEY);
	DWORD n = *len, out = final ? (n / 8 + 1) * 8 : n;
	if (!final && n % 8) return fail(NTE_BAD_DATA);
	if (!data || out > buflen) { *len = out; return data ? fail(ERROR_MORE_DATA) : 1; }
	if (final) memset(data + n, (int)(out - n), out - n);
	RC2_cbc_encrypt(data, data, out, &k->rc2, k->iv, RC2_ENCRYPT);
	if (final) memset(k->iv, 0, 8);
	*len = out;
	return 1;
}

EXPORT BOOL CryptDecrypt(DWORD key, DWORD hash, BOOL final, DWORD flags, uint8_t *data, DWORD *len)
{
	cobj *k = get(key, C_KEY);
	(void)hash; (void)flags;
	if (!k) return fail(NTE_BAD_KEY);
	DWORD n = *len;
	if (n % 8 || (final && n == 0)) return fail(NTE_BAD_DATA);
	RC2_cbc_encrypt(data, data, n, &k->rc2, k->iv, RC2_DECRYPT);
	if (final) {
		memset(k->iv, 0, 8);
		uint8_t pad = data[n - 1];
		if (pad < 1 || pad > 8) return fail(NTE_BAD_DATA);
		for (DWORD i = n - pad; i < n; i++) if (data[i] != pad) return fail(NTE_BAD_DATA);
		n -= pad;
	}
	*len = n;
	return 1;
}
