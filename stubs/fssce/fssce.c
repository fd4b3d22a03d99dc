/* Stand-in for fssce.dll, the phone's scan engine. A small working engine written from its
 * callers (001 ScanEngine, NativeScanApi): it loads the signature database fsavppc.dat (plain
 * format below, test signatures only), scans files for the signatures, honours the cancel flag,
 * replaces its database on update, reports versions, and with real-time on watches the device's
 * user folders (inotify) and posts WM_FLSHIELD_SCAN / WM_FLSHIELD_INFECT to the registered window
 * through the coredll stand-in's message queue. Exports #23/#24/#25 (literal names) are the
 * info-window entry points.
 *
 * fsavppc.dat, one item a line, '#' starts a comment:
 *   version <build>                         database build number
 *   signature <threat name> <hex bytes>     a file containing these bytes carries the threat
 * Test signatures of the shipped database: Test.Signature.A is the text JALVIBEX-ENGINE-TEST-SIGNATURE-A,
 * Test.Signature.B the text JALVIBEX-ENGINE-TEST-SIGNATURE-B.
 * Reported infections get engine ids kept in fsavppc.inf beside the database
 * ("<id>\t<threat names>\t<CE path>" lines), so an id stays valid across runs. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <unistd.h>
#include <pthread.h>
#include <sys/inotify.h>
#include <sys/stat.h>
#include <dirent.h>
#include "../coredll/coredll.h"

#define EXPORT __attribute__((visibility("default")))
#define ENGINE_MAJOR 1
#define ENGINE_MINOR 0
#define ENGINE_SP 0
#define WM_FLSHIELD_SCAN 7277
#define WM_FLSHIELD_INFECT 7282
#define WM_INFO 2524

typedef struct { char name[128]; uint8_t *bytes; size_t len; } signature;

static pthread_rwlock_t dblock = PTHREAD_RWLOCK_INITIALIZER;
static pthread_mutex_t inflock = PTHREAD_MUTEX_INITIALIZER;
static signature *sigs;
static int nsigs, started;
static uint32_t db_build;
static size_t maxlen;
static char dbdir[4096], tmpdir[4096];
static intptr_t window, info_window;
static volatile int cancel_flag;

static int parse_db(const char *path, signature **out, int *count, uint32_t *build)
{
	FILE *f = fopen(path, "r");
	char line[4096];
	int n = 0, cap = 0, ok = 0;
	signature *s = NULL;
	if (!f) return -1;
	while (fgets(line, sizeof line, f)) {
		char name[128], hex[3800];
		unsigned b;
		if (line[0] == '#' || line[0] == '\n' || line[0] == '\r') continue;
		if (sscanf(line, "version %u", &b) == 1) { *build = b; ok = 1; continue; }
		if (sscanf(line, "signature %127s %3799s", name, hex) != 2 || strlen(hex) % 2) { ok = 0; break; }
		if (n == cap) { cap = cap ? cap * 2 : 16; s = realloc(s, (size_t)cap * sizeof *s); }
		snprintf(s[n].name, sizeof s[n].name, "%s", name);
		s[n].len = strlen(hex) / 2;
		s[n].bytes = malloc(s[n].len);
		for (size_t i = 0; i < s[n].len; i++) {
			unsigned v;
			if (sscanf(hex + 2 * i, "%2x", &v) != 1) ok = 0;
			s[n].bytes[i] = (uint8_t)v;
		}
		n++;
	}
	fclose(f);
	if (!ok || n == 0) { for (int i = 0; i < n; i++) free(s[i].bytes); free(s); return -1; }
	*out = s; *count = n;
	return 0;
}

static void install_db(signature *s, int n, uint32_t build)
{
	pthread_rwlock_wrlock(&dblock);
	for (int i = 0; i < nsigs; i++) free(sigs[i].bytes);
	free(sigs);
	sigs = s; nsigs = n; db_build = build; maxlen = 0;
	for (int i = 0; i < n; i++) if (s[i].len > maxlen) maxlen = s[i].len;
	pthread_rwlock_unlock(&dblock);
}

static void device_dir(const char *ce, char *out, size_t n)
{
	if (ce && *ce) CoreDevicePath(ce, out, n);
	else CoreDevicePath(getenv("DEVICE_INSTALL_DIR") ? getenv("DEVICE_INSTALL_DIR") : "\\", out, n);
}

/* The engine id of an infection (path, threats), kept in fsavppc.inf; a known pair keeps its id. */
static uint32_t infection_id(const char *cepath, const char *threats)
{
	char f[4200], line[5000];
	uint32_t id = 0, max = 0;
	snprintf(f, sizeof f, "%s/fsavppc.inf", dbdir);
	pthread_mutex_lock(&inflock);
	FILE *fp = fopen(f, "r");
	while (fp && fgets(line, sizeof line, fp)) {
		char *t = strchr(line, '\t'), *p = t ? strchr(t + 1, '\t') : NULL;
		uint32_t i = (uint32_t)strtoul(line, NULL, 10);
		if (i > max) max = i;
		if (!p) continue;
		*p++ = 0;
		p[strcspn(p, "\n")] = 0;
		if (!strcmp(t + 1, threats) && !strcmp(p, cepath)) id = i;
	}
	if (fp) fclose(fp);
	if (!id && (fp = fopen(f, "a"))) { id = max + 1; fprintf(fp, "%u\t%s\t%s\n", id, threats, cepath); fclose(fp); }
	pthread_mutex_unlock(&inflock);
	return id;
}

/* 0 scanned (threat names in found, count returned in *hits), 1 aborted, 2 unable to scan. */
static int scan_path(const char *unixpath, char *found, size_t fsz, uint32_t *hits, int honour_cancel)
{
	struct stat st;
	int fd = open(unixpath, O_RDONLY);
	*hits = 0; found[0] = 0;
	if (fd < 0) return 2;
	if (fstat(fd, &st) != 0 || !S_ISREG(st.st_mode)) { close(fd); return 2; }
	pthread_rwlock_rdlock(&dblock);
	char *seen = calloc((size_t)nsigs + 1, 1);
	size_t keep = maxlen ? maxlen - 1 : 0, have = 0, chunk = 65536;
	uint8_t *buf = malloc(chunk + keep);
	int result = 0;
	for (;;) {
		if (honour_cancel && cancel_flag) { result = 1; break; }
		ssize_t r = read(fd, buf + have, chunk);
		if (r < 0) { result = 2; break; }
		if (r == 0) break;
		have += (size_t)r;
		for (int i = 0; i < nsigs; i++)
			if (!seen[i] && memmem(buf, have, sigs[i].bytes, sigs[i].len)) seen[i] = 1;
		size_t k = have < keep ? have : keep;
		memmove(buf, buf + have - k, k);
		have = k;
	}
	for (int i = 0; result == 0 && i < nsigs; i++)
		if (seen[i]) {
			size_t l = strlen(found);
			snprintf(found + l, fsz - l, "%s%s", l ? ", " : "", sigs[i].name);
			(*hits)++;
		}
	pthread_rwlock_unlock(&dblock);
	free(buf); free(seen);
	close(fd);
	return result;
}

/* The device path as the CE path the engine reports (backslashes). */
static char *ce_path(const char *unixpath, char *out, size_t n)
{
	snprintf(out, n, "%s", unixpath);
	for (char *c = out; *c; c++) if (*c == '/') *c = '\\';
	return out;
}

EXPORT int ScanEngineScanFile(const char *cepath, uint32_t *first, uint32_t *second)
{
	char p[4096], found[1024], ce[4096];
	uint32_t hits;
	*first = 0; *second = 0;
	if (cancel_flag) return 1;
	if (!started) return 2;
	CoreDevicePath(cepath, p, sizeof p);
	int r = scan_path(p, found, sizeof found, &hits, 1);
	if (r == 0 && hits) { *first = infection_id(ce_path(p, ce, sizeof ce), found); *second = hits; }
	return r;
}

EXPORT void ScanEngineSetCancel(int on) { cancel_flag = on; }

EXPORT int ScanEngineGetInfection(uint32_t id, char *path, int pathChars, char *threat, int threatChars)
{
	char f[4200], line[5000];
	int rc = 1;
	snprintf(f, sizeof f, "%s/fsavppc.inf", dbdir);
	pthread_mutex_lock(&inflock);
	FILE *fp = fopen(f, "r");
	while (fp && rc && fgets(line, sizeof line, fp)) {
		char *t = strchr(line, '\t'), *p = t ? strchr(t + 1, '\t') : NULL;
		if (!p || strtoul(line, NULL, 10) != id) continue;
		*p++ = 0;
		p[strcspn(p, "\n")] = 0;
		snprintf(path, (size_t)pathChars, "%s", p);
		snprintf(threat, (size_t)threatChars, "%s", t + 1);
		rc = 0;
	}
	if (fp) fclose(fp);
	pthread_mutex_unlock(&inflock);
	return rc;
}

/* ---------- real-time scanning ---------- */

static pthread_t rts_thread;
static volatile int rts_on, rts_stop;
static char *watched[4096];

static void watch_tree(int fd, const char *dir)
{
	int wd = inotify_add_watch(fd, dir, IN_CLOSE_WRITE | IN_MOVED_TO | IN_CREATE | IN_ONLYDIR);
	if (wd < 0 || wd >= 4096) return;
	free(watched[wd]);
	watched[wd] = strdup(dir);
	DIR *d = opendir(dir);
	struct dirent *e;
	while (d && (e = readdir(d))) {
		char sub[4600];
		struct stat st;
		if (e->d_name[0] == '.' && (!e->d_name[1] || (e->d_name[1] == '.' && !e->d_name[2]))) continue;
		snprintf(sub, sizeof sub, "%s/%s", dir, e->d_name);
		if (lstat(sub, &st) == 0 && S_ISDIR(st.st_mode)) watch_tree(fd, sub);
	}
	if (d) closedir(d);
}

static void realtime_scan(const char *unixpath)
{
	char found[1024], ce[4096];
	uint32_t hits;
	struct stat st;
	if (lstat(unixpath, &st) != 0 || !S_ISREG(st.st_mode)) return;
	if (scan_path(unixpath, found, sizeof found, &hits, 0) != 0 || !hits) return;
	uint32_t id = infection_id(ce_path(unixpath, ce, sizeof ce), found);
	PostMessage(window, WM_FLSHIELD_SCAN, (intptr_t)id, (intptr_t)hits);
	PostMessage(window, WM_FLSHIELD_INFECT, (intptr_t)id, 0);
}

static void *rts_main(void *arg)
{
	char list[4096], buf[8192];
	int fd = inotify_init1(IN_CLOEXEC);
	(void)arg;
	snprintf(list, sizeof list, "%s", getenv("FSSCE_WATCH") ? getenv("FSSCE_WATCH") : "\\My Documents;\\Temp;\\Windows");
	for (char *save, *c = strtok_r(list, ";", &save); c; c = strtok_r(NULL, ";", &save)) {
		char p[4096];
		CoreDevicePath(c, p, sizeof p);
		watch_tree(fd, p);
	}
	while (!rts_stop) {
		struct pollfd pf = { fd, POLLIN, 0 };
		if (poll(&pf, 1, 200) <= 0) continue;
		ssize_t n = read(fd, buf, sizeof buf);
		for (char *p = buf; n > 0 && p < buf + n;) {
			struct inotify_event *e = (struct inotify_event *)p;
			p += sizeof *e + e->len;
			if (e->wd < 0 || e->wd >= 4096 || !watched[e->wd] || !e->len) continue;
			char full[4600];
			snprintf(full, sizeof full, "%s/%s", watched[e->wd], e->name);
			if (e->mask & IN_ISDIR) { if (e->mask & (IN_CREATE | IN_MOVED_TO)) watch_tree(fd, full); }
			else if (e->mask & (IN_CLOSE_WRITE | IN_MOVED_TO)) realtime_scan(full);
		}
	}
	close(fd);
	for (int i = 0; i < 4096; i++) { free(watched[i]); watched[i] = NULL; }
	return NULL;
}

EXPORT int ScanEngineSetRealTime(int on)
{
	if (!started) return 1;
	if (on && !rts_on) {
		rts_stop = 0;
		if (pthread_create(&rts_thread, NULL, rts_main, NULL) != 0) return 2;
		rts_on = 1;
	} else if (!on && rts_on) {
		rts_stop = 1;
		pthread_join(rts_thread, NULL);
		rts_on = 0;
	}
	return 0;
}

/* ---------- start, stop, update, versions ---------- */

EXPORT int ScanEngineStart(intptr_t hwnd, const char *dbfolder, const char *tempfolder)
{
	char path[4200];
	signature *s;
	int n;
	uint32_t build = 0;
	device_dir(dbfolder, dbdir, sizeof dbdir);
	device_dir(tempfolder && *tempfolder ? tempfolder : dbfolder, tmpdir, sizeof tmpdir);
	snprintf(path, sizeof path, "%s/fsavppc.dat", dbdir);
	if (parse_db(path, &s, &n, &build) != 0) return 4;
	install_db(s, n, build);
	window = hwnd;
	started = 1;
	return 0;
}

EXPORT int ScanEngineStop(void)
{
	ScanEngineSetRealTime(0);
	started = 0;
	window = 0;
	return 0;
}

/* Checks the update file, writes it over fsavppc.dat (through the temp folder) and loads it. */
EXPORT int ScanEngineUpdate(const char *updateFile, const char *dbfolder, const char *tempfolder)
{
	char src[4096], tmp[4200], dst[4200];
	signature *s;
	int n;
	uint32_t build = 0;
	CoreDevicePath(updateFile, src, sizeof src);
	if (parse_db(src, &s, &n, &build) != 0) return 4;
	if (dbfolder && *dbfolder) device_dir(dbfolder, dbdir, sizeof dbdir);
	if (tempfolder && *tempfolder) device_dir(tempfolder, tmpdir, sizeof tmpdir);
	snprintf(tmp, sizeof tmp, "%s/fsavppc.new", tmpdir);
	snprintf(dst, sizeof dst, "%s/fsavppc.dat", dbdir);
	FILE *in = fopen(src, "rb"), *out = fopen(tmp, "wb");
	char buf[8192];
	size_t k;
	int err = !in || !out;
	while (!err && (k = fread(buf, 1, sizeof buf, in)) > 0) err = fwrite(buf, 1, k, out) != k;
	if (in) fclose(in);
	if (out && fclose(out) != 0) err = 1;
	if (err || rename(tmp, dst) != 0) {
		unlink(tmp);
		for (int i = 0; i < n; i++) free(s[i].bytes);
		free(s);
		return errno ? errno : 5;
	}
	install_db(s, n, build);
	if (info_window) PostMessage(info_window, WM_INFO, 0, 0);
	return 0;
}

EXPORT int ScanEngineGetVersion(uint32_t *v1, uint32_t *v2, uint32_t *v3, uint32_t *build)
{
	*v1 = ENGINE_MAJOR; *v2 = ENGINE_MINOR; *v3 = ENGINE_SP;
	pthread_rwlock_rdlock(&dblock);
	*build = db_build;
	pthread_rwlock_unlock(&dblock);
	return started ? 0 : 1;
}

/* ---------- info window (ordinals 23, 24, 25) ---------- */

int info_register(intptr_t hwnd) __asm__("\"#23\"");
int info_get(uint8_t *buf, uint32_t *len) __asm__("\"#24\"");
int info_unregister(void) __asm__("\"#25\"");

EXPORT int info_register(intptr_t hwnd)
{
	if (!hwnd) return 2;
	info_window = hwnd;
	return 0;
}

/* UTF-16 text "build=<n>;signatures=<n>"; 1 (warning) with the needed size when len is too small. */
EXPORT int info_get(uint8_t *buf, uint32_t *len)
{
	char text[64];
	pthread_rwlock_rdlock(&dblock);
	snprintf(text, sizeof text, "build=%u;signatures=%d", db_build, nsigs);
	pthread_rwlock_unlock(&dblock);
	uint32_t need = (uint32_t)(strlen(text) + 1) * 2;
	if (!len) return 2;
	if (!buf || *len < need) { *len = need; return 1; }
	for (uint32_t i = 0; i < need / 2; i++) { buf[2 * i] = (uint8_t)text[i]; buf[2 * i + 1] = 0; }
	*len = need;
	return 0;
}

EXPORT int info_unregister(void)
{
	if (!info_window) return 2;
	info_window = 0;
	return 0;
}
