/*
 * Stand-in for SM4.dll, the native SM4 library that TransAction loads through DllInvoke, for
 * running FenteVia and its tests under Mono on Linux. Built by gcc into a file named SM4.dll beside
 * the assemblies; not part of the program that ships for Windows. The cipher is OpenSSL's libcrypto.
 *
 *   int encryptData(char *sin, char *key, char *sout)
 *   int decryptData(char *sin, char *key, char *sout)
 *
 * sin is hex text (whole 16-byte blocks, as the callers align it), key is 32 hex digits; SM4-ECB
 * without padding. sout receives the result as upper-case hex of the same length, NUL-terminated.
 * Returns 0 on success, -1 on bad input or a cipher error (sout is then "").
 */
#include <openssl/evp.h>
#include <stdlib.h>
#include <string.h>

static int hex_value(char c)
{
    if (c >= '0' && c <= '9')
        return c - '0';
    if (c >= 'a' && c <= 'f')
        return c - 'a' + 10;
    if (c >= 'A' && c <= 'F')
        return c - 'A' + 10;
    return -1;
}

/* hex text to bytes; returns the byte count, or -1 when the text is not whole hex pairs */
static int from_hex(const char *hex, unsigned char *out)
{
    int len = (int)strlen(hex);
    int i;
    if (len % 2 != 0)
        return -1;
    for (i = 0; i < len / 2; i++)
    {
        int hi = hex_value(hex[2 * i]);
        int lo = hex_value(hex[2 * i + 1]);
        if (hi < 0 || lo < 0)
            return -1;
        out[i] = (unsigned char)(hi * 16 + lo);
    }
    return len / 2;
}

static int sm4_ecb(const char *sin, const char *key, char *sout, int enc)
{
    static const char digits[] = "0123456789ABCDEF";
    unsigned char k[16];
    unsigned char *in, *out;
    int n, outl = 0, fin = 0, i, ret = -1;
    EVP_CIPHER_CTX *ctx;

    if (sout == NULL)
        return -1;
    sout[0] = '\0';
    if (sin == NULL || key == NULL || strlen(key) != 32 || from_hex(key, k) != 16)
        return -1;
    in = malloc(strlen(sin) / 2 + 1);
    out = malloc(strlen(sin) / 2 + 16);
    ctx = EVP_CIPHER_CTX_new();
    n = in ? from_hex(sin, in) : -1;
    if (out != NULL && ctx != NULL && n >= 0 && n % 16 == 0
        && EVP_CipherInit_ex(ctx, EVP_sm4_ecb(), NULL, k, NULL, enc) == 1
        && EVP_CIPHER_CTX_set_padding(ctx, 0) == 1
        && EVP_CipherUpdate(ctx, out, &outl, in, n) == 1
        && EVP_CipherFinal_ex(ctx, out + outl, &fin) == 1)
    {
        for (i = 0; i < outl + fin; i++)
        {
            sout[2 * i] = digits[out[i] >> 4];
            sout[2 * i + 1] = digits[out[i] & 15];
        }
        sout[2 * (outl + fin)] = '\0';
        ret = 0;
    }
    EVP_CIPHER_CTX_free(ctx);
    free(in);
    free(out);
    return ret;
}

int encryptData(char *sin, char *key, char *sout)
{
    return sm4_ecb(sin, key, sout, 1);
}

int decryptData(char *sin, char *key, char *sout)
{
    return sm4_ecb(sin, key, sout, 0);
}
