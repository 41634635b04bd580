/*
 * Stand-in for the maker's native AESCrypto.dll, which cannot be had here.
 * Written from the calls of the wrapper Bratalin.Crypto.AESCrypto
 * (003_BratalinValidator/src/Bratalin/Crypto/AESCrypto.cs) alone; OpenSSL's libcrypto does
 * the AES and RSA work. The build compiles it into libAESCrypto.so next to
 * Bratalin.Validator.exe, and the <dllmap> in Bratalin.Validator.exe.config points the
 * wrapper's ".\AESCrypto.dll" at it under Mono. On Windows the real DLL is used.
 *
 * Line file (AESInit with "wb" or "rb", AESWrite, AESReadLine, AESeof, AESClose):
 *   "AESLINE1" | salt (16 random bytes) | record 0 | record 1 | ...
 *   key    = PBKDF2-HMAC-SHA256(password, salt, 10000 rounds), 32 bytes
 *   record = length n (uint32, little-endian) | n bytes AES-256-GCM ciphertext | 16-byte tag;
 *            the nonce is the record number (8 bytes, little-endian) and 4 zero bytes.
 *   Record 0 holds the empty text and is the password check: a tag that does not match it
 *   means a wrong password. Records 1.. hold the lines, without line ends, in order.
 *
 * Key block (AESGetKey, AESDecryptFileToBuffer), starting at a byte offset in the file, in the
 * layout that the managed AcaSupport.Crypto.AESCrypto writes:
 *   "Bratalin05" | key length k (int32, LE) | IV length v (int32, LE) |
 *   AES key encrypted with RSA-OAEP (SHA-1) [k] | IV [v] | AES-CBC body with PKCS#7 padding,
 *   to the end of the file.
 *   The AES key is text of 16, 24 or 32 characters. The private key file holds the RSA
 *   private key as hex text of its PKCS#8 DER form (as AESCryptoBase reads it).
 *
 * Errors: each call except AESeof and AESGetLastError clears the last error and, on
 * failure, sets it to a text that AESGetLastError hands out; it is empty on success.
 */
#include <errno.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>
#include <openssl/rand.h>
#include <openssl/rsa.h>
#include <openssl/x509.h>

#define MAGIC "AESLINE1"
#define SALT_LEN 16
#define TAG_LEN 16
#define KEY_LEN 32
#define ROUNDS 10000
#define PLAINTEXT_MAX 32014 /* BufferSize.Plaintext: the wrapper's read buffer */
#define ERROR_MAX 511       /* the wrapper's error buffer holds 512 */
#define AES_KEY_MAX 32      /* the wrapper's key buffer holds 32 */
#define SIGNATURE "Bratalin05"

static FILE *s_file;
static int s_writing;
static unsigned char s_key[KEY_LEN];
static uint64_t s_record;
static char s_error[ERROR_MAX + 1];

static void set_error(const char *p_format, ...)
{
	va_list args;
	va_start(args, p_format);
	vsnprintf(s_error, sizeof s_error, p_format, args);
	va_end(args);
}

/* Encrypts or decrypts one record with the file key; the nonce is the record number. */
static int gcm(int p_encrypt, const unsigned char *p_in, int p_len, unsigned char *p_out, unsigned char *p_tag)
{
	unsigned char nonce[12] = {0};
	int len = 0, ok;
	for (int i = 0; i < 8; i++)
		nonce[i] = (unsigned char)(s_record >> (8 * i));

	EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
	ok = EVP_CipherInit_ex(ctx, EVP_aes_256_gcm(), NULL, s_key, nonce, p_encrypt)
		&& (p_encrypt || EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_SET_TAG, TAG_LEN, p_tag))
		&& EVP_CipherUpdate(ctx, p_out, &len, p_in, p_len)
		&& EVP_CipherFinal_ex(ctx, p_out + len, &len)
		&& (!p_encrypt || EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_GET_TAG, TAG_LEN, p_tag));
	EVP_CIPHER_CTX_free(ctx);
	return ok;
}

static int write_record(const char *p_text)
{
	static unsigned char out[PLAINTEXT_MAX];
	unsigned char len[4], tag[TAG_LEN];
	size_t n = strlen(p_text);

	if (n > PLAINTEXT_MAX)
	{
		set_error("The line is longer than %d bytes.", PLAINTEXT_MAX);
		return 0;
	}
	for (int i = 0; i < 4; i++)
		len[i] = (unsigned char)(n >> (8 * i));
	if (!gcm(1, (const unsigned char *)p_text, (int)n, out, tag)
		|| fwrite(len, 1, 4, s_file) != 4 || fwrite(out, 1, n, s_file) != n || fwrite(tag, 1, TAG_LEN, s_file) != TAG_LEN)
	{
		set_error("Cannot write the encrypted line.");
		return 0;
	}
	s_record++;
	return 1;
}

/* Reads and decrypts the next record into p_text (PLAINTEXT_MAX + 1 bytes); -1 on failure. */
static int read_record(char *p_text)
{
	static unsigned char in[PLAINTEXT_MAX];
	unsigned char len[4], tag[TAG_LEN];
	size_t n;

	if (fread(len, 1, 4, s_file) != 4)
	{
		set_error("Cannot read past the end of the file.");
		return -1;
	}
	n = len[0] | (len[1] << 8) | (len[2] << 16) | ((size_t)len[3] << 24);
	if (n > PLAINTEXT_MAX || fread(in, 1, n, s_file) != n || fread(tag, 1, TAG_LEN, s_file) != TAG_LEN)
	{
		set_error("The encrypted file is damaged.");
		return -1;
	}
	if (!gcm(0, in, (int)n, (unsigned char *)p_text, tag))
	{
		p_text[0] = '\0';
		set_error(s_record == 0 ? "Wrong password." : "The encrypted file is damaged.");
		return -1;
	}
	p_text[n] = '\0';
	s_record++;
	return (int)n;
}

void AESClose(void)
{
	s_error[0] = '\0';
	if (s_file != NULL && fclose(s_file) != 0)
		set_error("Cannot close the encrypted file: %s", strerror(errno));
	s_file = NULL;
}

void AESInit(const char *p_fileName, const char *p_mode, const char *p_password)
{
	unsigned char head[sizeof MAGIC - 1 + SALT_LEN];
	static char check[PLAINTEXT_MAX + 1];

	AESClose();
	s_writing = strcmp(p_mode, "wb") == 0;
	if (!s_writing && strcmp(p_mode, "rb") != 0)
	{
		set_error("Unknown mode %s.", p_mode);
		return;
	}
	s_file = fopen(p_fileName, p_mode);
	if (s_file == NULL)
	{
		set_error("Cannot open %s: %s", p_fileName, strerror(errno));
		return;
	}

	if (s_writing)
	{
		memcpy(head, MAGIC, sizeof MAGIC - 1);
		RAND_bytes(head + sizeof MAGIC - 1, SALT_LEN);
		if (fwrite(head, 1, sizeof head, s_file) != sizeof head)
			set_error("Cannot write %s.", p_fileName);
	}
	else if (fread(head, 1, sizeof head, s_file) != sizeof head || memcmp(head, MAGIC, sizeof MAGIC - 1) != 0)
	{
		set_error("%s is not an encrypted line file.", p_fileName);
	}
	if (s_error[0] == '\0')
	{
		PKCS5_PBKDF2_HMAC(p_password, (int)strlen(p_password), head + sizeof MAGIC - 1, SALT_LEN,
			ROUNDS, EVP_sha256(), KEY_LEN, s_key);
		s_record = 0;
		if (s_writing ? write_record("") : read_record(check) >= 0)
			return;
	}
	fclose(s_file);
	s_file = NULL;
}

int AESWrite(const char *p_text)
{
	s_error[0] = '\0';
	if (s_file == NULL || !s_writing)
	{
		set_error("No encrypted file is open for writing.");
		return -1;
	}
	return write_record(p_text) ? 0 : -1;
}

int AESReadLine(char *r_text)
{
	s_error[0] = '\0';
	r_text[0] = '\0';
	if (s_file == NULL || s_writing)
	{
		set_error("No encrypted file is open for reading.");
		return -1;
	}
	return read_record(r_text);
}

void AESeof(int *r_eof)
{
	int c = s_file == NULL || s_writing ? EOF : fgetc(s_file);
	*r_eof = c == EOF;
	if (c != EOF)
		ungetc(c, s_file);
}

void AESGetLastError(char *r_error)
{
	strcpy(r_error, s_error);
}

/* Reads the key block at p_offset of p_file: whole file in *r_data, the parts as pointers. */
static int read_block(const char *p_file, int p_offset, unsigned char **r_data, unsigned char **r_key, int *r_keyLen,
	unsigned char **r_iv, int *r_ivLen, unsigned char **r_body, long *r_bodyLen)
{
	FILE *file = fopen(p_file, "rb");
	long size, head = (long)sizeof SIGNATURE - 1 + 8;
	unsigned char *p;

	*r_data = NULL;
	if (file == NULL)
	{
		set_error("Cannot open %s: %s", p_file, strerror(errno));
		return 0;
	}
	fseek(file, 0, SEEK_END);
	size = ftell(file);
	rewind(file);
	*r_data = malloc(size + 1);
	if (fread(*r_data, 1, size, file) != (size_t)size)
		size = 0;
	fclose(file);

	if (p_offset < 0 || size - p_offset < head || memcmp(*r_data + p_offset, SIGNATURE, sizeof SIGNATURE - 1) != 0)
	{
		set_error("%s has no %s key block at offset %d.", p_file, SIGNATURE, p_offset);
		return 0;
	}
	p = *r_data + p_offset + sizeof SIGNATURE - 1;
	*r_keyLen = p[0] | (p[1] << 8) | (p[2] << 16) | (p[3] << 24);
	*r_ivLen = p[4] | (p[5] << 8) | (p[6] << 16) | (p[7] << 24);
	*r_bodyLen = size - p_offset - head - *r_keyLen - *r_ivLen;
	if (*r_keyLen < 0 || *r_ivLen < 0 || *r_keyLen > size || *r_ivLen > size || *r_bodyLen < 0)
	{
		set_error("The key block of %s is damaged.", p_file);
		return 0;
	}
	*r_key = p + 8;
	*r_iv = *r_key + *r_keyLen;
	*r_body = *r_iv + *r_ivLen;
	return 1;
}

/* Decrypts the RSA-encrypted AES key with the private key in p_privKeyPath into r_key. */
static int decrypt_key(const unsigned char *p_encrypted, int p_len, const char *p_privKeyPath, char *r_key)
{
	FILE *file = fopen(p_privKeyPath, "r");
	unsigned char der[8192], out[512];
	const unsigned char *q = der;
	size_t derLen = 0, outLen = sizeof out;
	int c, high = -1, ok = 0;
	EVP_PKEY *pkey = NULL;
	EVP_PKEY_CTX *ctx = NULL;

	if (file == NULL)
	{
		set_error("Cannot open %s: %s", p_privKeyPath, strerror(errno));
		return 0;
	}
	/* hex text: two digits a byte; anything else (line ends) is skipped */
	while ((c = fgetc(file)) != EOF && derLen < sizeof der)
	{
		int v = c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'f' ? c - 'a' + 10 : c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1;
		if (v < 0)
			continue;
		if (high < 0)
			high = v;
		else
		{
			der[derLen++] = (unsigned char)(high << 4 | v);
			high = -1;
		}
	}
	fclose(file);

	pkey = d2i_AutoPrivateKey(NULL, &q, (long)derLen);
	if (pkey == NULL)
		set_error("%s holds no private key.", p_privKeyPath);
	else if ((ctx = EVP_PKEY_CTX_new(pkey, NULL)) == NULL || EVP_PKEY_decrypt_init(ctx) <= 0
		|| EVP_PKEY_CTX_set_rsa_padding(ctx, RSA_PKCS1_OAEP_PADDING) <= 0
		|| EVP_PKEY_decrypt(ctx, out, &outLen, p_encrypted, (size_t)p_len) <= 0)
		set_error("The key cannot be decrypted with the private key %s.", p_privKeyPath);
	else if (outLen > AES_KEY_MAX)
		set_error("The decrypted key is longer than %d bytes.", AES_KEY_MAX);
	else
	{
		memcpy(r_key, out, outLen);
		r_key[outLen] = '\0';
		ok = 1;
	}
	EVP_PKEY_CTX_free(ctx);
	EVP_PKEY_free(pkey);
	return ok;
}

void AESGetKey(const char *p_encryptedFilePath, int p_offset, const char *p_privKeyPath, char *r_key)
{
	unsigned char *data, *key, *iv, *body;
	int keyLen, ivLen;
	long bodyLen;

	s_error[0] = '\0';
	r_key[0] = '\0';
	if (read_block(p_encryptedFilePath, p_offset, &data, &key, &keyLen, &iv, &ivLen, &body, &bodyLen))
		decrypt_key(key, keyLen, p_privKeyPath, r_key);
	free(data);
}

/*
 * Decrypts the body of the key block into r_plainText. The AES key is p_privKeyPath itself when
 * p_isActualKey is set, else the block's key decrypted with that private key file. Returns the
 * length of the text in UTF-16 characters, as the wrapper cuts the marshalled string to it.
 */
int AESDecryptFileToBuffer(const char *p_encryptedFilePath, int p_offset, const char *p_privKeyPath, char *r_plainText,
	int p_isActualKey)
{
	unsigned char *data, *key, *iv, *body;
	int keyLen, ivLen, len = 0, fin = 0, chars = -1;
	long bodyLen;
	char aesKey[AES_KEY_MAX + 1];
	const EVP_CIPHER *cipher = NULL;
	EVP_CIPHER_CTX *ctx = NULL;

	s_error[0] = '\0';
	r_plainText[0] = '\0';
	if (!read_block(p_encryptedFilePath, p_offset, &data, &key, &keyLen, &iv, &ivLen, &body, &bodyLen))
		goto done;
	if (p_isActualKey)
		snprintf(aesKey, sizeof aesKey, "%s", p_privKeyPath);
	else if (!decrypt_key(key, keyLen, p_privKeyPath, aesKey))
		goto done;

	switch (strlen(aesKey))
	{
		case 16: cipher = EVP_aes_128_cbc(); break;
		case 24: cipher = EVP_aes_192_cbc(); break;
		case 32: cipher = EVP_aes_256_cbc(); break;
	}
	if (cipher == NULL || ivLen != 16)
	{
		set_error("The AES key must be 16, 24 or 32 characters long and the IV 16 bytes.");
		goto done;
	}
	ctx = EVP_CIPHER_CTX_new();
	if (!EVP_DecryptInit_ex(ctx, cipher, NULL, (unsigned char *)aesKey, iv)
		|| !EVP_DecryptUpdate(ctx, (unsigned char *)r_plainText, &len, body, (int)bodyLen)
		|| !EVP_DecryptFinal_ex(ctx, (unsigned char *)r_plainText + len, &fin))
	{
		r_plainText[0] = '\0';
		set_error("%s cannot be decrypted with this key.", p_encryptedFilePath);
		goto done;
	}
	len += fin;
	r_plainText[len] = '\0';
	chars = 0;
	for (int i = 0; i < len; i++)
	{
		unsigned char b = (unsigned char)r_plainText[i];
		chars += ((b & 0xC0) != 0x80) + (b >= 0xF0);
	}
done:
	EVP_CIPHER_CTX_free(ctx);
	free(data);
	return chars;
}
