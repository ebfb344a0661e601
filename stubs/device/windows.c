/*
 * Stand-in for the phone's window messages in coredll, for the message windows of the stand-in
 * Microsoft.WindowsCE.Forms (each registers itself with a callback): window titles
 * (SetWindowText, GetWindowText, FindWindow, which compares titles without case, as the
 * registry keeps key names in lower case), posted messages kept in one queue and taken either
 * by the window's own thread through GetMessage/DispatchMessage (a thread that pumps itself, as
 * InTheHand.WindowsMobile.PocketOutlook's interception windows do) or by the stand-in's MessageWindow on its Windows Forms thread,
 * and SendMessage, delivered at once. A message to any other window reaches no one. Also the CE
 * databases the code opens: the PIM databases, opened with a window to notify of changes, and the
 * categories database, whose records are the categories that the stored items use.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "device.h"

#define WM_QUIT 0x12


typedef intptr_t (*window_callback)(void *hwnd, int msg, intptr_t wparam, intptr_t lparam, int posted);

typedef struct window {
	void *hwnd;
	pthread_t owner;
	char title[256];
	window_callback callback;
	struct window *next;
} window;

typedef struct posted {
	void *hwnd;
	int msg;
	intptr_t wparam, lparam;
	struct posted *next;
} posted;

static window *windows;
static posted *queue;
static pthread_mutex_t window_mutex = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t queue_cond = PTHREAD_COND_INITIALIZER;

static window *find(void *hwnd)
{
	for (window *w = windows; w; w = w->next)
		if (w->hwnd == hwnd)
			return w;
	return NULL;
}

/* Called by the stand-in MessageWindow on the thread that creates it. */
void MessageWindowRegister(void *hwnd, window_callback callback)
{
	window *w = calloc(1, sizeof *w);
	w->hwnd = hwnd;
	w->owner = pthread_self();
	w->callback = callback;
	pthread_mutex_lock(&window_mutex);
	w->next = windows;
	windows = w;
	pthread_mutex_unlock(&window_mutex);
	radio_on();
}

void MessageWindowUnregister(void *hwnd)
{
	pthread_mutex_lock(&window_mutex);
	for (window **pp = &windows; *pp; pp = &(*pp)->next)
		if ((*pp)->hwnd == hwnd) {
			window *w = *pp;
			*pp = w->next;
			free(w);
			break;
		}
	for (posted **pp = &queue; *pp;)
		if ((*pp)->hwnd == hwnd) {
			posted *p = *pp;
			*pp = p->next;
			free(p);
		} else
			pp = &(*pp)->next;
	pthread_mutex_unlock(&window_mutex);
}

/* Takes the oldest message posted to hwnd (or, with hwnd NULL, to any window of this thread). */
static posted *take(void *hwnd)
{
	for (posted **pp = &queue; *pp; pp = &(*pp)->next) {
		window *w = find((*pp)->hwnd);
		if (hwnd ? (*pp)->hwnd == hwnd : w && pthread_equal(w->owner, pthread_self())) {
			posted *p = *pp;
			*pp = p->next;
			return p;
		}
	}
	return NULL;
}

/* For the stand-in MessageWindow's Windows Forms thread: the next message posted to hwnd. */
int MessageWindowNext(void *hwnd, int *msg, intptr_t *wparam, intptr_t *lparam)
{
	pthread_mutex_lock(&window_mutex);
	posted *p = take(hwnd);
	pthread_mutex_unlock(&window_mutex);
	if (!p)
		return 0;
	*msg = p->msg, *wparam = p->wparam, *lparam = p->lparam;
	free(p);
	return 1;
}

int PostMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
	posted *p = calloc(1, sizeof *p), **tail;
	p->hwnd = hwnd, p->msg = msg, p->wparam = wparam, p->lparam = lparam;
	pthread_mutex_lock(&window_mutex);
	window *w = find(hwnd);
	window_callback callback = w ? w->callback : NULL;
	if (w) {
		for (tail = &queue; *tail; tail = &(*tail)->next)
			;
		*tail = p;
		pthread_cond_broadcast(&queue_cond);
	}
	pthread_mutex_unlock(&window_mutex);
	if (!callback) {
		free(p);
		return 0;
	}
	callback(hwnd, msg, wparam, lparam, 1);	/* tells a Windows Forms window to take its messages */
	return 1;
}

/* MSG as the managed code lays it out: hwnd, then 32-bit message, wParam, lParam, time, point. */
typedef struct {
	void *hwnd;
	int32_t message, wParam, lParam, time, x, y;
} MSG;

int GetMessage(MSG *m, void *hwnd, int min, int max)
{
	posted *p;
	pthread_mutex_lock(&window_mutex);
	while ((p = take(hwnd)) == NULL)
		pthread_cond_wait(&queue_cond, &window_mutex);
	pthread_mutex_unlock(&window_mutex);
	memset(m, 0, sizeof *m);
	m->hwnd = p->hwnd;
	m->message = p->msg;
	m->wParam = (int32_t)p->wparam;
	m->lParam = (int32_t)p->lparam;
	free(p);
	return m->message != WM_QUIT;
}

intptr_t SendMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
	pthread_mutex_lock(&window_mutex);
	window *w = find(hwnd);
	window_callback callback = w ? w->callback : NULL;
	pthread_mutex_unlock(&window_mutex);
	return callback ? callback(hwnd, msg, wparam, lparam, 0) : 0;
}

intptr_t DispatchMessage(MSG *m)
{
	return SendMessage(m->hwnd, m->message, m->wParam, m->lParam);
}

/* Mono passes the title as UTF-8. */
int SetWindowText(void *hwnd, const char *text)
{
	pthread_mutex_lock(&window_mutex);
	window *w = find(hwnd);
	if (w)
		snprintf(w->title, sizeof w->title, "%s", text ? text : "");
	pthread_mutex_unlock(&window_mutex);
	return w != NULL;
}

/* Into a byte buffer, as UTF-16; returns the characters written. */
int GetWindowText(void *hwnd, wchar *buf, int max)
{
	int n = 0;
	pthread_mutex_lock(&window_mutex);
	window *w = find(hwnd);
	if (w && max > 0 && to_utf16(w->title, buf, (size_t)max))
		while (buf[n])
			n++;
	pthread_mutex_unlock(&window_mutex);
	return n;
}

void *FindWindow(const char *cls, const char *title)
{
	void *hwnd = NULL;
	pthread_mutex_lock(&window_mutex);
	for (window *w = windows; w && !hwnd; w = w->next)
		if (title && strcasecmp(w->title, title) == 0)
			hwnd = w->hwnd;
	pthread_mutex_unlock(&window_mutex);
	return hwnd;
}

/* ---- CE databases ---- */

#define CEDB_HANDLE 0x40000000
#define MAX_DBS 64

static struct { int used, folder, oid; void *notify_hwnd; int next_record; } dbs[MAX_DBS];

static const struct { const char *name; int folder; } pim_dbs[] = {
	{ "Appointments Database", 9 }, { "Contacts Database", 10 }, { "Tasks Database", 13 },
	{ "\\Categories Database", 0 }, { "CategoryMainDB", 0 },
};

/* The notification request: dwSize, then the window handle as 32 bits. */
uint32_t CeOpenDatabaseEx(const unsigned char *volume, int *oid, const char *name, uint32_t sort, int flags, const unsigned char *notify)
{
	size_t k = 0;
	while (k < sizeof pim_dbs / sizeof *pim_dbs && strcmp(pim_dbs[k].name, name))
		k++;
	if (k == sizeof pim_dbs / sizeof *pim_dbs)
		return 0;
	pthread_mutex_lock(&window_mutex);
	int i = 0;
	while (i < MAX_DBS && dbs[i].used)
		i++;
	if (i < MAX_DBS) {
		uint32_t hwnd = 0;
		if (notify)
			memcpy(&hwnd, notify + 4, 4);
		dbs[i].used = 1;
		dbs[i].folder = pim_dbs[k].folder;
		dbs[i].oid = 0x100 + (int)k;
		dbs[i].notify_hwnd = (void *)(uintptr_t)hwnd;
		dbs[i].next_record = 0;
		*oid = dbs[i].oid;
	}
	pthread_mutex_unlock(&window_mutex);
	return i < MAX_DBS ? CEDB_HANDLE + i : 0;
}

/* Closes a database handle; other handles are not the databases' (1 all the same). */
int cedb_close(uintptr_t handle)
{
	if (handle >= CEDB_HANDLE && handle < CEDB_HANDLE + MAX_DBS) {
		pthread_mutex_lock(&window_mutex);
		dbs[handle - CEDB_HANDLE].used = 0;
		pthread_mutex_unlock(&window_mutex);
	}
	return 1;
}

void pim_notify(int folder, int msg, int oid)
{
	void *targets[MAX_DBS];
	int oids[MAX_DBS], n = 0;
	pthread_mutex_lock(&window_mutex);
	for (int i = 0; i < MAX_DBS; i++)
		if (dbs[i].used && dbs[i].folder == folder && dbs[i].notify_hwnd)
			targets[n] = dbs[i].notify_hwnd, oids[n++] = dbs[i].oid;
	pthread_mutex_unlock(&window_mutex);
	for (int i = 0; i < n; i++)
		PostMessage(targets[i], msg, oid, oids[i]);
}

/* Reads the next record (the databases are opened to move on after each read): a category's name
   as one CEPROPVAL {propid, flags, value @8} of type VT_LPWSTR, the string after it. The buffer
   is the caller's to free (LocalFree). Returns the record's oid, 0 at the end. */
int CeReadRecordPropsEx(uintptr_t handle, int flags, int16_t *count, const uint32_t *ids, void **buffer, int *size, void *heap)
{
	static char names[256][64];
	int i = (int)(handle - CEDB_HANDLE), record = -1;
	if (handle < CEDB_HANDLE || i >= MAX_DBS || !dbs[i].used || dbs[i].folder != 0)
		return 0;
	device_lock();
	int n = poom_categories(names, 256);
	if (dbs[i].next_record < n) {
		record = dbs[i].next_record++;
		wchar text[64];
		to_utf16(names[record], text, 64);
		size_t len = 0;
		while (text[len])
			len++;
		unsigned char *rec = LocalAlloc(0x40, (int)(16 + 2 * (len + 1)));
		uint32_t propid = 0x00010000 | 31, str = (uint32_t)(uintptr_t)(rec + 16);	/* VT_LPWSTR */
		memcpy(rec, &propid, 4);
		memcpy(rec + 8, &str, 4);
		memcpy(rec + 16, text, 2 * len);
		*buffer = rec;
		*size = (int)(16 + 2 * (len + 1));
		*count = 1;
	}
	device_unlock();
	return record < 0 ? 0 : 0x2000 + record;
}
