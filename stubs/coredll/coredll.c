/* Stand-in for coredll.dll, the Windows CE / Windows Mobile system library, on the device stand-in
 * (stubs/device). It exports the entry names the programs' DllImport("coredll") declarations use:
 * message queue and cross-process window lookup/posting between the programs on the device,
 * events, waits, processes (mono inside the device), file enumeration/attributes, CryptoAPI (MD5,
 * RC2 via OpenSSL), device identity from settings, and plain answers for what only a phone does
 * (GDI drawing, shell icons, notifications, reboot, power off). Strings arrive as UTF-8 (Mono's
 * default CharSet). Windows of all programs are registered in $COREDLL_RUN/windows, each process
 * receives posted/sent messages on the datagram socket $COREDLL_RUN/proc/<pid>. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <errno.h>
#include <time.h>
#include <unistd.h>
#include <signal.h>
#include <dirent.h>
#include <fnmatch.h>
#include <pthread.h>
#include <sys/stat.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <sys/socket.h>
#include <sys/un.h>
#include "coredll.h"

#define EXPORT __attribute__((visibility("default")))
typedef int BOOL;
typedef uint32_t DWORD;

/* ---------- paths ---------- */

/* CE path (backslashes) to the device's own path; components are matched case-insensitively. */
EXPORT void CoreDevicePath(const char *ce, char *out, size_t n)
{
	size_t i;
	snprintf(out, n, "%s", ce ? ce : "");
	for (i = 0; out[i]; i++) if (out[i] == '\\') out[i] = '/';
	for (char *r = out, *w = out; ; r++) { if (!(*r == '/' && r[1] == '/')) *w++ = *r; if (!*r) break; }
	struct stat st;
	if (lstat(out, &st) == 0 || out[0] != '/') return;
	char res[4096] = "", *save = NULL, tmp[4096];
	snprintf(tmp, sizeof tmp, "%s", out);
	for (char *c = strtok_r(tmp, "/", &save); c; c = strtok_r(NULL, "/", &save)) {
		char cand[4096];
		snprintf(cand, sizeof cand, "%s/%s", res, c);
		if (lstat(cand, &st) != 0) {
			DIR *d = opendir(res[0] ? res : "/");
			struct dirent *e;
			while (d && (e = readdir(d)))
				if (!strcasecmp(e->d_name, c)) { snprintf(cand, sizeof cand, "%s/%s", res, e->d_name); break; }
			if (d) closedir(d);
		}
		snprintf(res, sizeof res, "%s", cand);
	}
	if (res[0]) snprintf(out, n, "%s", res);
}

static const char *run_dir(void)
{
	static char dir[512];
	if (!dir[0]) {
		const char *r = getenv("COREDLL_RUN");
		if (r) snprintf(dir, sizeof dir, "%s", r);
		else snprintf(dir, sizeof dir, "/tmp/coredll-run-%d", (int)getuid());
		char sub[600];
		mkdir(dir, 0700);
		snprintf(sub, sizeof sub, "%s/windows", dir); mkdir(sub, 0700);
		snprintf(sub, sizeof sub, "%s/proc", dir); mkdir(sub, 0700);
		snprintf(sub, sizeof sub, "%s/events", dir); mkdir(sub, 0700);
	}
	return dir;
}

static uint64_t now_ms(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return (uint64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

static void deadline(struct timespec *ts, DWORD ms)
{
	clock_gettime(CLOCK_REALTIME, ts);
	ts->tv_sec += ms / 1000;
	ts->tv_nsec += (long)(ms % 1000) * 1000000;
	if (ts->tv_nsec >= 1000000000) { ts->tv_sec++; ts->tv_nsec -= 1000000000; }
}

/* A program of the device is alive; an ended child (zombie) of this process is reaped and counts as ended. */
static int alive(int pid)
{
	int e = errno, r = pid > 0 && waitpid(pid, NULL, WNOHANG) != pid && (kill(pid, 0) == 0 || errno == EPERM);
	errno = e;
	return r;
}

/* ---------- message queue ---------- */

typedef struct { intptr_t hwnd; uint32_t message; intptr_t wParam, lParam; uint32_t time; int32_t x, y; } MSG;

typedef struct qmsg {
	struct qmsg *next;
	MSG m;
	int sent, reply_pid, done;
	uint64_t seq;
	intptr_t result;
} qmsg;

typedef struct { int type, pid; uint64_t seq; int64_t hwnd; uint32_t msg; int64_t w, l, result; } packet;
enum { P_POST = 1, P_SEND, P_REPLY };

static pthread_mutex_t qlock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t qcond = PTHREAD_COND_INITIALIZER;
static qmsg *qhead, *qtail;
static int quit_posted, quit_code;
static pump_fn pump;
static deliver_fn deliver;
static pthread_t pump_thread;
static int pump_known;
static volatile uint64_t last_poll;
static intptr_t local_windows[256];
static int local_count;
static int sock = -1;
static uint64_t next_seq = 1;
static struct { uint64_t seq; int done; intptr_t result; } waits[32];

static intptr_t sext(intptr_t v) { return (intptr_t)(int32_t)(uint32_t)v; }

static void enqueue(qmsg *e)
{
	e->m.time = (uint32_t)now_ms();
	pthread_mutex_lock(&qlock);
	if (qtail) qtail->next = e; else qhead = e;
	qtail = e;
	pthread_cond_broadcast(&qcond);
	pthread_mutex_unlock(&qlock);
}

static qmsg *take(int (*pred)(qmsg *))
{
	qmsg *p = NULL, *e;
	for (e = qhead; e; p = e, e = e->next)
		if (pred(e)) {
			if (p) p->next = e->next; else qhead = e->next;
			if (qtail == e) qtail = p;
			e->next = NULL;
			return e;
		}
	return NULL;
}

static int is_sent(qmsg *e) { return e->sent; }
static int is_posted(qmsg *e) { return !e->sent; }
static int is_local_window(intptr_t h)
{
	for (int i = 0; i < local_count; i++) if (local_windows[i] == h) return 1;
	return 0;
}
static int for_message_window(qmsg *e) { return e->sent || is_local_window(e->m.hwnd); }

static intptr_t call_deliver(intptr_t h, uint32_t msg, intptr_t w, intptr_t l)
{
	int handled = 0;
	return deliver ? deliver(h, (int)msg, w, l, &handled) : 0;
}

static void send_packet(int pid, packet *p)
{
	struct sockaddr_un a = { .sun_family = AF_UNIX };
	snprintf(a.sun_path, sizeof a.sun_path, "%s/proc/%d", run_dir(), pid);
	sendto(sock, p, sizeof *p, 0, (struct sockaddr *)&a, sizeof a);
}

static void finish_sent(qmsg *e)
{
	intptr_t r = call_deliver(e->m.hwnd, e->m.message, e->m.wParam, e->m.lParam);
	if (e->reply_pid) {
		packet p = { P_REPLY, getpid(), e->seq, e->m.hwnd, e->m.message, 0, 0, r };
		send_packet(e->reply_pid, &p);
		free(e);
		return;
	}
	pthread_mutex_lock(&qlock);
	e->result = r;
	e->done = 1;
	pthread_cond_broadcast(&qcond);
	pthread_mutex_unlock(&qlock);
}

static void *receiver(void *arg)
{
	packet p;
	(void)arg;
	for (;;) {
		ssize_t n = recv(sock, &p, sizeof p, 0);
		if (n != sizeof p) { if (n < 0 && errno != EINTR) usleep(10000); continue; }
		if (p.type == P_REPLY) {
			pthread_mutex_lock(&qlock);
			for (int i = 0; i < 32; i++)
				if (waits[i].seq == p.seq) { waits[i].done = 1; waits[i].result = p.result; }
			pthread_cond_broadcast(&qcond);
			pthread_mutex_unlock(&qlock);
			continue;
		}
		qmsg *e = calloc(1, sizeof *e);
		e->m.hwnd = p.hwnd; e->m.message = p.msg; e->m.wParam = p.w; e->m.lParam = p.l;
		if (p.type == P_SEND) { e->sent = 1; e->reply_pid = p.pid; e->seq = p.seq; }
		enqueue(e);
	}
	return NULL;
}

static void init_ipc(void)
{
	struct sockaddr_un a = { .sun_family = AF_UNIX };
	snprintf(a.sun_path, sizeof a.sun_path, "%s/proc/%d", run_dir(), (int)getpid());
	unlink(a.sun_path);
	sock = socket(AF_UNIX, SOCK_DGRAM | SOCK_CLOEXEC, 0);
	if (bind(sock, (struct sockaddr *)&a, sizeof a) != 0) return;
	pthread_t t;
	pthread_create(&t, NULL, receiver, NULL);
	pthread_detach(t);
}

static void ensure_ipc(void)
{
	static pthread_once_t once = PTHREAD_ONCE_INIT;
	pthread_once(&once, init_ipc);
}

static void window_file(intptr_t h, char *out, size_t n) { snprintf(out, n, "%s/windows/%llx", run_dir(), (unsigned long long)h); }

static void write_window(intptr_t h, const char *title)
{
	char f[700], tmp[720];
	window_file(h, f, sizeof f);
	snprintf(tmp, sizeof tmp, "%s.%d", f, (int)getpid());
	FILE *fp = fopen(tmp, "w");
	if (!fp) return;
	fprintf(fp, "%d\n%s", (int)getpid(), title ? title : "");
	fclose(fp);
	rename(tmp, f);
}

/* pid of the program owning a registered window, 0 if none is known; title copied if asked. */
static int window_owner(intptr_t h, char *title, size_t n)
{
	char f[700];
	int pid = 0;
	window_file(h, f, sizeof f);
	FILE *fp = fopen(f, "r");
	if (!fp) return 0;
	if (fscanf(fp, "%d\n", &pid) != 1) pid = 0;
	if (title) { size_t k = fread(title, 1, n - 1, fp); title[k] = 0; }
	fclose(fp);
	if (!alive(pid)) { unlink(f); return 0; }
	return pid;
}

EXPORT void StandInSetCallbacks(pump_fn p, deliver_fn d) { pump = p; deliver = d; ensure_ipc(); }

EXPORT void StandInRegisterWindow(intptr_t hwnd, int add)
{
	char f[700];
	ensure_ipc();
	pthread_mutex_lock(&qlock);
	if (add && !pump_known) { pump_thread = pthread_self(); pump_known = 1; }
	if (add && local_count < 256 && !is_local_window(hwnd)) local_windows[local_count++] = hwnd;
	for (int i = 0; !add && i < local_count; i++)
		if (local_windows[i] == hwnd) local_windows[i] = local_windows[--local_count];
	pthread_mutex_unlock(&qlock);
	if (add) { if (window_owner(hwnd, NULL, 0) != getpid()) write_window(hwnd, ""); }
	else if (window_owner(hwnd, NULL, 0) == getpid()) { window_file(hwnd, f, sizeof f); unlink(f); }
}

/* Delivers queued messages of message windows (and sent messages, whose senders wait) when the
 * program's own loop has not asked for messages for a while (a modal dialog or Application.Run). */
EXPORT int StandInDispatchPending(void)
{
	int n = 0;
	if (now_ms() - last_poll < 200) return 0;
	for (;;) {
		pthread_mutex_lock(&qlock);
		qmsg *e = take(for_message_window);
		pthread_mutex_unlock(&qlock);
		if (!e) return n;
		n++;
		if (e->sent) finish_sent(e);
		else { call_deliver(e->m.hwnd, e->m.message, e->m.wParam, e->m.lParam); free(e); }
	}
}

static void note_pump_thread(void)
{
	pump_thread = pthread_self();
	pump_known = 1;
	last_poll = now_ms();
}

EXPORT int GetMessageW(MSG *m, intptr_t hwnd, uint32_t mn, uint32_t mx)
{
	(void)hwnd; (void)mn; (void)mx;
	ensure_ipc();
	note_pump_thread();
	for (;;) {
		pthread_mutex_lock(&qlock);
		qmsg *e = take(is_sent);
		if (e) { pthread_mutex_unlock(&qlock); finish_sent(e); continue; }
		e = take(is_posted);
		if (e) { pthread_mutex_unlock(&qlock); *m = e->m; free(e); last_poll = now_ms(); return 1; }
		if (quit_posted) {
			quit_posted = 0;
			memset(m, 0, sizeof *m);
			m->message = 0x12; m->wParam = quit_code;
			pthread_mutex_unlock(&qlock);
			return 0;
		}
		pthread_mutex_unlock(&qlock);
		if (pump) pump();
		last_poll = now_ms();
		pthread_mutex_lock(&qlock);
		if (!qhead && !quit_posted) {
			struct timespec ts;
			deadline(&ts, pump ? 10 : 100);
			pthread_cond_timedwait(&qcond, &qlock, &ts);
		}
		pthread_mutex_unlock(&qlock);
	}
}

EXPORT BOOL PeekMessage(MSG *m, intptr_t hwnd, uint32_t mn, uint32_t mx, uint32_t remove)
{
	(void)hwnd; (void)mn; (void)mx;
	note_pump_thread();
	pthread_mutex_lock(&qlock);
	int empty = !qhead && !quit_posted;
	pthread_mutex_unlock(&qlock);
	if (empty && pump) pump();
	pthread_mutex_lock(&qlock);
	qmsg *e;
	while ((e = take(is_sent))) { pthread_mutex_unlock(&qlock); finish_sent(e); pthread_mutex_lock(&qlock); }
	BOOL found = 0;
	for (e = qhead; e; e = e->next) if (!e->sent) break;
	if (e) {
		*m = e->m;
		found = 1;
		if (remove & 1) { e = take(is_posted); free(e); }
	} else if (quit_posted) {
		memset(m, 0, sizeof *m);
		m->message = 0x12; m->wParam = quit_code;
		found = 1;
		if (remove & 1) quit_posted = 0;
	}
	pthread_mutex_unlock(&qlock);
	return found;
}

EXPORT BOOL TranslateMessage(MSG *m) { (void)m; return 0; }

EXPORT intptr_t DispatchMessage(MSG *m) { return call_deliver(m->hwnd, m->message, m->wParam, m->lParam); }

EXPORT void PostQuitMessage(int code)
{
	pthread_mutex_lock(&qlock);
	quit_posted = 1; quit_code = code;
	pthread_cond_broadcast(&qcond);
	pthread_mutex_unlock(&qlock);
}

EXPORT BOOL PostMessage(intptr_t hwnd, uint32_t msg, intptr_t w, intptr_t l)
{
	ensure_ipc();
	w = sext(w); l = sext(l);
	int pid = window_owner(hwnd, NULL, 0);
	if (pid && pid != getpid()) {
		packet p = { P_POST, getpid(), 0, hwnd, msg, w, l, 0 };
		send_packet(pid, &p);
		return 1;
	}
	qmsg *e = calloc(1, sizeof *e);
	e->m.hwnd = hwnd; e->m.message = msg; e->m.wParam = w; e->m.lParam = l;
	enqueue(e);
	return 1;
}

EXPORT intptr_t SendMessage(intptr_t hwnd, uint32_t msg, intptr_t w, intptr_t l)
{
	ensure_ipc();
	w = sext(w); l = sext(l);
	int on_pump = pump_known && pthread_equal(pump_thread, pthread_self());
	int pid = window_owner(hwnd, NULL, 0);
	if (pid && pid != getpid()) {
		int slot = -1;
		intptr_t r = 0;
		pthread_mutex_lock(&qlock);
		for (int i = 0; i < 32 && slot < 0; i++) if (!waits[i].seq) slot = i;
		if (slot < 0) { pthread_mutex_unlock(&qlock); return 0; }
		waits[slot].seq = next_seq++; waits[slot].done = 0;
		packet p = { P_SEND, getpid(), waits[slot].seq, hwnd, msg, w, l, 0 };
		pthread_mutex_unlock(&qlock);
		send_packet(pid, &p);
		pthread_mutex_lock(&qlock);
		while (!waits[slot].done && alive(pid)) {
			qmsg *e = on_pump ? take(is_sent) : NULL;
			if (e) { pthread_mutex_unlock(&qlock); finish_sent(e); pthread_mutex_lock(&qlock); continue; }
			struct timespec ts;
			deadline(&ts, 50);
			pthread_cond_timedwait(&qcond, &qlock, &ts);
		}
		r = waits[slot].result;
		waits[slot].seq = 0;
		pthread_mutex_unlock(&qlock);
		return r;
	}
	if (on_pump || !pump_known) return call_deliver(hwnd, msg, w, l);
	qmsg *e = calloc(1, sizeof *e);
	e->m.hwnd = hwnd; e->m.message = msg; e->m.wParam = w; e->m.lParam = l; e->sent = 1;
	enqueue(e);
	pthread_mutex_lock(&qlock);
	while (!e->done) pthread_cond_wait(&qcond, &qlock);
	intptr_t r = e->result;
	pthread_mutex_unlock(&qlock);
	free(e);
	return r;
}

EXPORT int SetWindowText(intptr_t hwnd, const char *title)
{
	ensure_ipc();
	write_window(hwnd, title);
	return 1;
}

static intptr_t find_window(const char *title)
{
	char d[600];
	snprintf(d, sizeof d, "%s/windows", run_dir());
	DIR *dir = opendir(d);
	struct dirent *e;
	intptr_t found = 0;
	while (title && dir && !found && (e = readdir(dir))) {
		char t[1024];
		if (e->d_name[0] == '.' || strchr(e->d_name, '.')) continue;
		intptr_t h = (intptr_t)strtoull(e->d_name, NULL, 16);
		if (window_owner(h, t, sizeof t) && !strcmp(t, title)) found = h;
	}
	if (dir) closedir(dir);
	return found;
}

EXPORT intptr_t FindWindow(const char *cls, const char *title) { (void)cls; return find_window(title); }

/* FindWindowW: the declaration passes the title as a pointer to UTF-16 text. */
EXPORT intptr_t FindWindowW(const char *cls, const uint16_t *title)
{
	char t[1024];
	size_t i = 0;
	(void)cls;
	if (!title) return 0;
	for (; title[i] && i < sizeof t - 1; i++) t[i] = title[i] < 128 ? (char)title[i] : '?';
	t[i] = 0;
	return find_window(t);
}

EXPORT int GetWindowThreadProcessId(intptr_t hwnd, uint32_t *pid)
{
	int p = window_owner(hwnd, NULL, 0);
	if (!p && is_local_window(hwnd)) p = getpid();
	if (pid) *pid = (uint32_t)p;
	return p;
}

/* ---------- handles: events, processes, find ---------- */

enum { H_EVENT = 0x45564e54, H_PROC, H_FIND, H_GDI, H_NOTIFY };

typedef struct event {
	int type, manual, signaled, refs;
	char name[256];
	struct event *next;
	pthread_mutex_t mu;
	pthread_cond_t cv;
} event;

typedef struct { int type, pid, child, exited; } proc;

static pthread_mutex_t hlock = PTHREAD_MUTEX_INITIALIZER;
static event *named_events;

static void event_file(const char *name, int pid, char *out, size_t n)
{
	char s[256];
	size_t i;
	snprintf(s, sizeof s, "%s", name);
	for (i = 0; s[i]; i++) if (s[i] == '/') s[i] = '_';
	snprintf(out, n, "%s/events/%s.%d", run_dir(), s, pid);
}

static int event_elsewhere(const char *name)
{
	char d[600], s[300];
	int found = 0;
	event_file(name, 0, s, sizeof s);
	char *base = strrchr(s, '/') + 1;
	base[strlen(base) - 1] = 0; /* "<name>." */
	snprintf(d, sizeof d, "%s/events", run_dir());
	DIR *dir = opendir(d);
	struct dirent *e;
	while (dir && (e = readdir(dir))) {
		size_t k = strlen(base);
		if (strncmp(e->d_name, base, k) || strchr(e->d_name + k, '.')) continue;
		int pid = atoi(e->d_name + k);
		if (pid == getpid()) continue;
		if (alive(pid)) found = 1;
		else { char f[900]; snprintf(f, sizeof f, "%s/%s", d, e->d_name); unlink(f); }
	}
	if (dir) closedir(dir);
	return found;
}

EXPORT void *CreateEvent(void *sa, BOOL manual, BOOL initial, const char *name)
{
	(void)sa;
	pthread_mutex_lock(&hlock);
	event *ev = NULL;
	int exists = 0;
	if (name && *name) {
		for (ev = named_events; ev && strcmp(ev->name, name); ev = ev->next);
		if (ev) { ev->refs++; exists = 1; }
		else if (event_elsewhere(name)) exists = 1;
	}
	if (!ev) {
		ev = calloc(1, sizeof *ev);
		ev->type = H_EVENT; ev->manual = manual; ev->signaled = initial; ev->refs = 1;
		pthread_mutex_init(&ev->mu, NULL);
		pthread_cond_init(&ev->cv, NULL);
		if (name && *name) {
			char f[900];
			snprintf(ev->name, sizeof ev->name, "%s", name);
			ev->next = named_events; named_events = ev;
			event_file(name, getpid(), f, sizeof f);
			FILE *fp = fopen(f, "w");
			if (fp) fclose(fp);
		}
	}
	pthread_mutex_unlock(&hlock);
	errno = exists ? 183 : 0;
	return ev;
}

EXPORT BOOL EventModify(event *ev, DWORD func)
{
	if (!ev || ev->type != H_EVENT) return 0;
	pthread_mutex_lock(&ev->mu);
	if (func == 2) ev->signaled = 0;
	else { ev->signaled = 1; pthread_cond_broadcast(&ev->cv); }
	if (func == 1) { pthread_mutex_unlock(&ev->mu); usleep(1000); pthread_mutex_lock(&ev->mu); ev->signaled = 0; }
	pthread_mutex_unlock(&ev->mu);
	return 1;
}

static int proc_done(proc *p)
{
	if (p->exited) return 1;
	if (p->child) { int st; if (waitpid(p->pid, &st, WNOHANG) == p->pid || (errno == ECHILD && !alive(p->pid))) p->exited = 1; }
	else if (!alive(p->pid)) p->exited = 1;
	return p->exited;
}

/* 1 if signalled (consumed for auto-reset events), 0 if not yet. */
static int try_object(void *h)
{
	int t = *(int *)h;
	if (t == H_PROC) return proc_done(h);
	if (t != H_EVENT) return 0;
	event *ev = h;
	pthread_mutex_lock(&ev->mu);
	int s = ev->signaled;
	if (s && !ev->manual) ev->signaled = 0;
	pthread_mutex_unlock(&ev->mu);
	return s;
}

EXPORT DWORD WaitForSingleObject(void *h, DWORD ms)
{
	if (!h || h == (void *)-1) return 0xFFFFFFFF;
	if (*(int *)h == H_EVENT) {
		event *ev = h;
		struct timespec ts;
		int r = 0;
		deadline(&ts, ms);
		pthread_mutex_lock(&ev->mu);
		while (!ev->signaled && r != ETIMEDOUT)
			r = ms == 0xFFFFFFFF ? pthread_cond_wait(&ev->cv, &ev->mu) : pthread_cond_timedwait(&ev->cv, &ev->mu, &ts);
		int s = ev->signaled;
		if (s && !ev->manual) ev->signaled = 0;
		pthread_mutex_unlock(&ev->mu);
		return s ? 0 : 258;
	}
	uint64_t end = now_ms() + ms;
	while (!try_object(h)) {
		if (ms != 0xFFFFFFFF && now_ms() >= end) return 258;
		usleep(20000);
	}
	return 0;
}

EXPORT DWORD WaitForMultipleObjects(DWORD n, void **hs, BOOL all, DWORD ms)
{
	uint64_t end = now_ms() + ms;
	for (;;) {
		DWORD k = 0;
		for (DWORD i = 0; i < n; i++)
			if (try_object(hs[i])) { if (!all) return i; k++; }
		if (all && k == n) return 0;
		if (ms != 0xFFFFFFFF && now_ms() >= end) return 258;
		usleep(10000);
	}
}

EXPORT DWORD MsgWaitForMultipleObjectsEx(DWORD n, void **hs, DWORD ms, DWORD wake, DWORD flags)
{
	uint64_t end = now_ms() + ms;
	(void)wake; (void)flags;
	for (;;) {
		for (DWORD i = 0; i < n; i++) if (try_object(hs[i])) return i;
		if (qhead) return n;
		if (ms != 0xFFFFFFFF && now_ms() >= end) return 258;
		usleep(10000);
	}
}

EXPORT void *OpenProcess(DWORD access, BOOL inherit, DWORD pid)
{
	(void)access; (void)inherit;
	if (!alive((int)pid)) { errno = 87; return NULL; }
	proc *p = calloc(1, sizeof *p);
	p->type = H_PROC; p->pid = (int)pid;
	return p;
}

typedef struct { void *hProcess, *hThread; uint32_t pid, tid; } PROCESS_INFORMATION;

/* Starts a program of the device: .exe images run with mono inside the same device root. */
EXPORT int CreateProcess(const char *image, const char *cmdline, void *sa, void *ta, int inherit,
	DWORD flags, void *env, void *dir, void *si, PROCESS_INFORMATION *pi)
{
	char path[4096], *argv[64], buf[4096];
	int argc = 0;
	(void)sa; (void)ta; (void)inherit; (void)flags; (void)env; (void)dir; (void)si;
	if (!image || !*image) { errno = 2; return 0; }
	if (image[0] != '\\' && image[0] != '/') {
		const char *inst = getenv("DEVICE_INSTALL_DIR");
		snprintf(buf, sizeof buf, "%s\\%s", inst ? inst : "\\Windows", image);
		CoreDevicePath(buf, path, sizeof path);
	} else CoreDevicePath(image, path, sizeof path);
	if (access(path, R_OK) != 0) { errno = 2; return 0; }
	size_t len = strlen(path);
	if (len > 4 && !strcasecmp(path + len - 4, ".exe")) argv[argc++] = "mono";
	argv[argc++] = path;
	snprintf(buf, sizeof buf, "%s", cmdline ? cmdline : "");
	for (char *c = buf; *c && argc < 63;) {
		while (*c == ' ') c++;
		if (!*c) break;
		char *start = c, *o = c;
		int q = 0;
		for (; *c && (q || *c != ' '); c++) { if (*c == '"') q = !q; else *o++ = *c; }
		if (*c) c++;
		*o = 0;
		argv[argc++] = start;
	}
	argv[argc] = NULL;
	pid_t pid = fork();
	if (pid < 0) { errno = 8; return 0; }
	if (pid == 0) {
		sigset_t none;
		sigemptyset(&none);
		sigprocmask(SIG_SETMASK, &none, NULL);
		execvp(argv[0], argv);
		_exit(127);
	}
	proc *p = calloc(1, sizeof *p);
	p->type = H_PROC; p->pid = pid; p->child = 1;
	if (pi) { pi->hProcess = p; pi->hThread = NULL; pi->pid = (uint32_t)pid; pi->tid = (uint32_t)pid; }
	errno = 0;
	return 1;
}

EXPORT BOOL CloseHandle(void *h)
{
	if (!h || h == (void *)-1) { errno = 6; return 0; }
	int t = *(int *)h;
	if (t == H_EVENT) {
		event *ev = h;
		pthread_mutex_lock(&hlock);
		if (--ev->refs == 0 && ev->name[0]) {
			char f[900];
			event **pp = &named_events;
			while (*pp && *pp != ev) pp = &(*pp)->next;
			if (*pp) *pp = ev->next;
			event_file(ev->name, getpid(), f, sizeof f);
			unlink(f);
			ev->type = 0;
			free(ev);
		} else if (ev->refs == 0) { ev->type = 0; free(ev); }
		pthread_mutex_unlock(&hlock);
		return 1;
	}
	if (t == H_PROC || t == H_NOTIFY) { *(int *)h = 0; free(h); return 1; }
	errno = 6;
	return 0;
}

/* ---------- files ---------- */

typedef struct { int type; DIR *dir; char path[4096], mask[512]; } finder;

static uint64_t filetime(time_t t) { return ((uint64_t)t + 11644473600ULL) * 10000000ULL; }

static uint32_t attributes(const char *path, struct stat *st)
{
	uint32_t a = S_ISDIR(st->st_mode) ? 0x10 : 0x20;
	if (access(path, W_OK) != 0) a |= 0x01;
	/* ROM files: the phone's \Windows holds its ROM image, which cannot be written; files there with
	 * no write bit stand for them and report FILE_ATTRIBUTE_INROM | READONLY, as the phone does. */
	if (S_ISREG(st->st_mode) && !(st->st_mode & 0222) && strstr(path, "/Windows/")) a |= 0x41;
	return a;
}

static void put32(uint8_t *b, int off, uint32_t v) { memcpy(b + off, &v, 4); }

static int utf8_to_utf16(const char *s, uint16_t *out, int max)
{
	int n = 0;
	const unsigned char *p = (const unsigned char *)s;
	while (*p && n < max - 2) {
		uint32_t c = *p++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more) c &= 0x3F >> more;
		while (more-- && (*p & 0xC0) == 0x80) c = (c << 6) | (*p++ & 0x3F);
		if (c >= 0x10000) { c -= 0x10000; out[n++] = 0xD800 | (c >> 10); out[n++] = 0xDC00 | (c & 0x3FF); }
		else out[n++] = (uint16_t)c;
	}
	out[n] = 0;
	return n;
}

static int fill_next(finder *f, uint8_t *buf)
{
	struct dirent *e;
	while ((e = readdir(f->dir))) {
		char full[4600];
		struct stat st;
		if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
		if (fnmatch(f->mask, e->d_name, FNM_CASEFOLD) != 0) continue;
		snprintf(full, sizeof full, "%s/%s", f->path, e->d_name);
		if (lstat(full, &st) != 0 || !(S_ISREG(st.st_mode) || S_ISDIR(st.st_mode))) continue;
		uint64_t c = filetime(st.st_ctime), a = filetime(st.st_atime), w = filetime(st.st_mtime);
		memset(buf, 0, 562);
		put32(buf, 0, attributes(full, &st));
		memcpy(buf + 4, &c, 8); memcpy(buf + 12, &a, 8); memcpy(buf + 20, &w, 8);
		put32(buf, 28, (uint32_t)((uint64_t)st.st_size >> 32));
		put32(buf, 32, (uint32_t)st.st_size);
		put32(buf, 36, (uint32_t)st.st_ino);
		uint16_t name[261] = {0};
		utf8_to_utf16(e->d_name, name, 261);
		memcpy(buf + 40, name, 520);
		return 1;
	}
	return 0;
}

EXPORT void *FindFirstFile(const char *pattern, uint8_t *buf)
{
	char p[4096];
	CoreDevicePath(pattern, p, sizeof p);
	char *slash = strrchr(p, '/');
	finder *f = calloc(1, sizeof *f);
	f->type = H_FIND;
	if (slash) { *slash = 0; snprintf(f->path, sizeof f->path, "%s", p[0] ? p : "/"); snprintf(f->mask, sizeof f->mask, "%s", slash + 1); }
	else { snprintf(f->path, sizeof f->path, "."); snprintf(f->mask, sizeof f->mask, "%s", p); }
	if (!strcmp(f->mask, "*.*")) strcpy(f->mask, "*");
	if (strcmp(f->path, "/") && slash == p) snprintf(f->path, sizeof f->path, "/");
	CoreDevicePath(f->path, p, sizeof p);
	snprintf(f->path, sizeof f->path, "%s", p);
	f->dir = opendir(f->path);
	if (!f->dir || !fill_next(f, buf)) {
		int err = f->dir ? 18 : (errno == EACCES ? 5 : 3);
		if (f->dir) closedir(f->dir);
		free(f);
		errno = err;
		return (void *)-1;
	}
	return f;
}

EXPORT BOOL FindNextFile(finder *f, uint8_t *buf)
{
	if (!f || f == (void *)-1 || f->type != H_FIND) { errno = 6; return 0; }
	if (fill_next(f, buf)) return 1;
	errno = 18;
	return 0;
}

EXPORT BOOL FindClose(finder *f)
{
	if (!f || f == (void *)-1 || f->type != H_FIND) return 0;
	closedir(f->dir);
	f->type = 0;
	free(f);
	return 1;
}

EXPORT DWORD GetFileAttributes(const char *ce)
{
	char p[4096];
	struct stat st;
	CoreDevicePath(ce, p, sizeof p);
	if (stat(p, &st) != 0) { errno = 2; return 0xFFFFFFFF; }
	return attributes(p, &st);
}

EXPORT BOOL SetFileAttributes(const char *ce, DWORD a)
{
	char p[4096];
	struct stat st;
	CoreDevicePath(ce, p, sizeof p);
	if (stat(p, &st) != 0) { errno = 2; return 0; }
	mode_t m = (a & 1) ? (st.st_mode & ~0222) : (st.st_mode | 0200);
	return chmod(p, m) == 0;
}

EXPORT DWORD GetTempPath(DWORD n, char *buf)
{
	const char *t = "\\Temp\\";
	if (buf && n > strlen(t)) strcpy(buf, t);
	return (DWORD)strlen(t);
}

/* ---------- system, shell ---------- */

EXPORT BOOL GetVersionEx(uint8_t *b)
{
	unsigned maj = 5, min = 2, build = 0;
	const char *v = getenv("DEVICE_OS_VERSION");
	if (v) sscanf(v, "%u.%u.%u", &maj, &min, &build);
	put32(b, 4, maj); put32(b, 8, min); put32(b, 12, build); put32(b, 16, 3);
	return 1;
}

EXPORT BOOL SHGetSpecialFolderPath(intptr_t hwnd, char *buf, int csidl, BOOL create)
{
	const char *p = NULL;
	(void)hwnd; (void)create;
	if (csidl == 0x26) p = getenv("DEVICE_PROGRAM_FILES") ? getenv("DEVICE_PROGRAM_FILES") : "\\Program Files";
	else if (csidl == 0x05) p = "\\My Documents";
	else if (csidl == 0x24) p = "\\Windows";
	else if (csidl == 0x00) p = "\\Windows\\Desktop";
	else if (csidl == 0x02) p = "\\Windows\\Start Menu\\Programs";
	else if (csidl == 0x07) p = "\\Windows\\StartUp";
	else if (csidl == 0x14) p = "\\Windows\\Fonts";
	else if (csidl == 0x06) p = "\\Windows\\Favorites";
	if (!p) return 0;
	snprintf(buf, 260, "%s", p);
	return 1;
}

/* A phone shows the file's shell icon; this machine has none to give (0 = no icon). */
EXPORT DWORD SHGetFileInfo(const char *path, DWORD attrs, uint8_t *info, DWORD cb, DWORD flags)
{
	(void)path; (void)attrs; (void)info; (void)cb; (void)flags;
	return 0;
}

/* The phone would open the document or URL; the device stand-in has no shell to open it with. */
EXPORT BOOL ShellExecuteEx(void *info) { (void)info; return 1; }

EXPORT BOOL KernelIoControl(DWORD code, void *in, DWORD ins, void *out, DWORD outs, DWORD *ret)
{
	(void)in; (void)ins; (void)out; (void)outs; (void)ret;
	if (code == 0x0101003C) fprintf(stderr, "coredll stand-in: reboot requested (not done on this machine)\n");
	return 1;
}

EXPORT void PowerOffSystem(void) { fprintf(stderr, "coredll stand-in: power off requested (not done on this machine)\n"); }

EXPORT void *CeSetUserNotificationEx(void *h, void *req, void *info)
{
	(void)req; (void)info;
	if (h) return h;
	int *n = calloc(1, sizeof(int) * 2);
	*n = H_NOTIFY;
	return n;
}

EXPORT BOOL CeClearUserNotification(void *h) { return CloseHandle(h); }

EXPORT void *LoadLibrary(const char *n) { (void)n; errno = 126; return NULL; }
EXPORT void *LoadLibraryEx(const char *n, void *f, DWORD fl) { (void)n; (void)f; (void)fl; errno = 126; return NULL; }
EXPORT BOOL FreeLibrary(void *h) { (void)h; return 0; }
EXPORT int MessageBeep(DWORD t) { (void)t; return 1; }
EXPORT void SignalStarted(DWORD seq) { (void)seq; }
