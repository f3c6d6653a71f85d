/*
 * bralafen stub: a stand-in for yassfs.dll, the native library behind src/Public/YassfsDll.cs,
 * which can't be had here. It exports every function that YassfsDll's NativeMethods declares.
 *
 * Real work: random bytes and the AES-128-CFB encryption of saved passwords (OpenSSL libcrypto),
 * the size and clearing of the local cache, and the announcement with its read mark. Its folder
 * is $YASSFS_HOME, else ~/.yassfs; the cache is its cache/ subfolder, the announcement the text
 * of announcement.txt there.
 *
 * Plain: no drive is mounted. Mount calls succeed once yassfs_init has run and keep a session
 * (jsessionid and arrayid) that yassfs_getSessionInfo copies out; there is no certificate store.
 *
 * Built by tests/bralafen.Tests.csproj: gcc -shared -fPIC yassfs.c -lcrypto -o libyassfs.so
 */
#define _XOPEN_SOURCE 700
#include <ftw.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include <openssl/evp.h>
#include <openssl/rand.h>

#define IV_SIZE 16
#define PASSWORD_SIZE 32          /* YassfsDll.PASSWORD_SIZE: it sizes the buffers it hands in */
#define ANNOUNCEMENT_CAPACITY 8001 /* the StringBuilder capacities in YassfsDll */
#define SESSION_CAPACITY 256

typedef void (*error_handler)(int code, const char *message);
typedef int (*warning_handler)(int code, const char *message);

static int initialized;
static char *base_url, *language, *ssl_certificate_path;
static char *proxy_host, *proxy_user_name, *proxy_password;
static int proxy_port, proxy_type, debug_log;
static error_handler on_error;
static warning_handler on_warning;
static char *session_jsessionid, *session_arrayid;

static void keep(char **field, const char *value)
{
    free(*field);
    *field = value ? strdup(value) : NULL;
}

/* $YASSFS_HOME, else ~/.yassfs, with name appended. */
static void home_path(char *path, size_t size, const char *name)
{
    const char *home = getenv("YASSFS_HOME");
    if (home && *home)
        snprintf(path, size, "%s/%s", home, name);
    else
        snprintf(path, size, "%s/.yassfs/%s", getenv("HOME") ? getenv("HOME") : ".", name);
}

static void copy_out(char *dst, size_t capacity, const char *src)
{
    snprintf(dst, capacity, "%s", src ? src : "");
}

/* ---- random bytes and encryption ---- */

int yassfs_setRandomBytes(unsigned char *buf, unsigned int nbytes)
{
    return RAND_bytes(buf, (int)nbytes) == 1 ? 0 : -1;
}

static int crypt_cfb(int encrypt, unsigned char *dst, const unsigned char *src, int len,
                     const unsigned char *key, const unsigned char *iv)
{
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    int out = 0, tail = 0, ok = ctx
        && EVP_CipherInit_ex(ctx, EVP_aes_128_cfb128(), NULL, key, iv, encrypt) == 1
        && EVP_CipherUpdate(ctx, dst, &out, src, len) == 1
        && EVP_CipherFinal_ex(ctx, dst + out, &tail) == 1;
    EVP_CIPHER_CTX_free(ctx);
    return ok ? out + tail : -1;
}

/* Writes the iv, then the ciphertext, to dst; dst holds max(49, len + 33) bytes. */
int yassfs_encryptBytes(unsigned char *dst, const unsigned char *src, int len,
                        const unsigned char *key, const unsigned char *iv)
{
    int capacity = len + 2 * IV_SIZE + 1 > PASSWORD_SIZE + IV_SIZE + 1 ? len + 2 * IV_SIZE + 1 : PASSWORD_SIZE + IV_SIZE + 1;
    if (len < 0 || IV_SIZE + len > capacity)
        return -1;
    memcpy(dst, iv, IV_SIZE);
    int n = crypt_cfb(1, dst + IV_SIZE, src, len, key, iv);
    return n < 0 ? -1 : IV_SIZE + n;
}

/* Takes the iv from the first 16 bytes of src and returns the plaintext length. */
int yassfs_decryptBytes(unsigned char *dst, const unsigned char *src, int len,
                        const unsigned char *key)
{
    if (len < IV_SIZE)
        return -1;
    return crypt_cfb(0, dst, src + IV_SIZE, len - IV_SIZE, key, src);
}

/* ---- cache ---- */

static long long cache_usage;

static int add_size(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    (void)path; (void)ftw;
    if (type == FTW_F)
        cache_usage += st->st_size;
    return 0;
}

static int remove_file(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    (void)st;
    if (type == FTW_F || type == FTW_SL)
        return unlink(path);
    /* the cache folder itself stays */
    return ftw->level > 0 ? rmdir(path) : 0;
}

int yassfs_getCacheUsage(long long *usage)
{
    char path[4096];
    home_path(path, sizeof path, "cache");
    cache_usage = 0;
    if (access(path, F_OK) == 0 && nftw(path, add_size, 16, FTW_PHYS) != 0)
        return -1;
    *usage = cache_usage;
    return 0;
}

int yassfs_clearCache(void)
{
    char path[4096];
    home_path(path, sizeof path, "cache");
    if (access(path, F_OK) != 0)
        return 0;
    return nftw(path, remove_file, 16, FTW_DEPTH | FTW_PHYS) == 0 ? 0 : -1;
}

/* ---- announcement ---- */

/* The time of announcement.txt in Unix seconds, or -1 when there is none. */
static long long announcement_time(void)
{
    char path[4096];
    struct stat st;
    home_path(path, sizeof path, "announcement.txt");
    return stat(path, &st) == 0 ? (long long)st.st_mtime : -1;
}

static long long read_mark(void)
{
    char path[4096];
    long long mark = -1;
    home_path(path, sizeof path, "announcement.read");
    FILE *f = fopen(path, "r");
    if (f) {
        if (fscanf(f, "%lld", &mark) != 1)
            mark = -1;
        fclose(f);
    }
    return mark;
}

int yassfs_getAnnouncement(int force, char *announcement, long long *modified)
{
    char path[4096];
    long long time = announcement_time();
    announcement[0] = '\0';
    *modified = 0;
    if (time < 0 || (!force && read_mark() == time))
        return 0;
    home_path(path, sizeof path, "announcement.txt");
    FILE *f = fopen(path, "rb");
    if (!f)
        return -1;
    size_t n = fread(announcement, 1, ANNOUNCEMENT_CAPACITY - 1, f);
    announcement[n] = '\0';
    fclose(f);
    *modified = time;
    return 0;
}

int yassfs_markReadCurrentAnnouncement(void)
{
    char path[4096];
    long long time = announcement_time();
    if (time < 0)
        return -1;
    home_path(path, sizeof path, "announcement.read");
    FILE *f = fopen(path, "w");
    if (!f)
        return -1;
    fprintf(f, "%lld\n", time);
    return fclose(f) == 0 ? 0 : -1;
}

/* ---- settings kept for a mount engine that is not rebuilt ---- */

int yassfs_init(const char *url, const char *lang, unsigned char debug, error_handler err)
{
    keep(&base_url, url);
    keep(&language, lang);
    debug_log = debug;
    on_error = err;
    initialized = 1;
    return 0;
}

int yassfs_setProxy(const char *host, int port, int type, const char *user_name, const char *password)
{
    keep(&proxy_host, host);
    proxy_port = port;
    proxy_type = type;
    keep(&proxy_user_name, user_name);
    keep(&proxy_password, password);
    return 0;
}

int yassfs_setSslCertificatePath(const char *path)
{
    keep(&ssl_certificate_path, path);
    return 0;
}

int yassfs_clearSslCertificatePath(void)
{
    keep(&ssl_certificate_path, NULL);
    return 0;
}

int yassfs_setWarningHandler(warning_handler handler)
{
    on_warning = handler;
    return 0;
}

/* There is no certificate store. */
int yassfs_getPKIInfo(char *corp_id, char *user_id, unsigned char *required_password)
{
    corp_id[0] = user_id[0] = '\0';
    *required_password = 0;
    return -1;
}

const char *yassfs_getVersionString(void)
{
    return "yassfs stand-in (bralafen stubs/yassfs)";
}

/* ---- mount and session ---- */

int yassfs_mount(const char *mount_point, const char *corp_id, const char *user_id,
                 const char *password, int mount_type, unsigned char blocking)
{
    unsigned char bytes[16];
    char jsessionid[2 * sizeof bytes + 1], arrayid[16];
    (void)mount_point; (void)corp_id; (void)user_id; (void)password; (void)mount_type; (void)blocking;
    if (!initialized || RAND_bytes(bytes, sizeof bytes) != 1)
        return -1;
    for (size_t i = 0; i < sizeof bytes; i++)
        sprintf(jsessionid + 2 * i, "%02X", bytes[i]);
    snprintf(arrayid, sizeof arrayid, "%d", 1 + bytes[0] % 8);
    keep(&session_jsessionid, jsessionid);
    keep(&session_arrayid, arrayid);
    return 0;
}

int yassfs_mountForSession(const char *mount_point, const char *corp_id, const char *user_id,
                           const char *jsessionid, const char *arrayid, int mount_type,
                           unsigned char blocking)
{
    (void)mount_point; (void)corp_id; (void)user_id; (void)mount_type; (void)blocking;
    if (!initialized)
        return -1;
    keep(&session_jsessionid, jsessionid);
    keep(&session_arrayid, arrayid);
    return 0;
}

int yassfs_onActivatedSessionWithOneTimePassword(const char *mount_point, int mount_type,
                                                 unsigned char blocking)
{
    (void)mount_point; (void)mount_type; (void)blocking;
    return initialized ? 0 : -1;
}

int yassfs_getSessionInfo(char *jsessionid, char *arrayid)
{
    copy_out(jsessionid, SESSION_CAPACITY, session_jsessionid);
    copy_out(arrayid, SESSION_CAPACITY, session_arrayid);
    return 0;
}

int yassfs_unmount(void)
{
    keep(&session_jsessionid, NULL);
    keep(&session_arrayid, NULL);
    return 0;
}
