/*
 * Stand-in phone: what its C files share. The helpers of device.c (the device folder, UTF-8 and
 * UTF-16), the memory that the managed code sees (one arena below 2 GB, since the libraries keep
 * pointers in 32-bit ints), and the COM objects that DispCallFunc calls by v-table slot.
 */
#ifndef DEVICE_H
#define DEVICE_H
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>

typedef uint16_t wchar;

const char *device_dir(void);
int make_dirs(const char *path);
void to_utf8(const wchar *s, int n, char *out, size_t size);
int to_utf16(const char *s, wchar *out, size_t size);
int append_line(const char *file, const char *a, const char *b);
/* a field of the stand-in's tab-separated files (poom.c): \, tab and newline escaped with \ */
void put_escaped(FILE *f, const char *s);
void unescape(char *s);

/* ---- memory below 2 GB (ole.c) ---- */
void *arena_alloc(size_t n);	/* zeroed; NULL when the arena is full */
void arena_free(void *p);
void *arena_realloc(void *p, size_t n);
void *arena_alloc_more(size_t n, void *parent);	/* freed with its parent */
void *LocalAlloc(uint32_t flags, int bytes);
int arena_owns(void *parent, void *child);	/* child was allocated with parent (arena_alloc_more) */
wchar *bstr_from_utf8(const char *s);
char *utf8_dup(const wchar *s);	/* malloc'd */

/* One lock around the whole phone: COM calls come from any thread, Release from the finalizer. */
void device_lock(void);
void device_unlock(void);

/* ---- COM objects ---- */
typedef struct {
	uint16_t vt, r1, r2, r3;
	union { int32_t i; uint32_t u; int64_t l; double d; } v;
} variant;

enum { VT_EMPTY = 0, VT_I2 = 2, VT_I4 = 3, VT_R8 = 5, VT_DATE = 7, VT_BSTR = 8, VT_BOOL = 11,
	VT_I8 = 20, VT_UI8 = 21, VT_INT = 22, VT_UINT = 23, VT_ARRAY = 0x2000 };

#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((int)0x80004001)
#define E_NOINTERFACE ((int)0x80004002)
#define E_POINTER ((int)0x80004003)
#define E_FAIL ((int)0x80004005)
#define E_OUTOFMEMORY ((int)0x8007000E)
#define E_INVALIDARG ((int)0x80070057)

typedef struct com_object com_object;
typedef struct {
	/* 1 when the object answers QueryInterface for this IID (IUnknown always) */
	int (*query)(com_object *o, const unsigned char *iid);
	/* the method in v-table slot (byte offset / 4), with its arguments; returns the HRESULT */
	int (*call)(com_object *o, int slot, variant **a, int n);
	void (*destroy)(com_object *o);
} com_class;

struct com_object {
	const com_class *cls;
	int refs;
};

void *com_new(const com_class *cls, size_t size);	/* one reference */
void com_addref(com_object *o);
void com_release(com_object *o);
int guid_eq(const unsigned char *a, const char *text);	/* text as "05058F23-20BE-11d2-8F18-0000F87A4335" */

/* arguments: out-pointers come as a 32-bit address (VT_I4) or a pinned 64-bit one (VT_INT) */
void *arg_ptr(variant *v);
int32_t arg_int(variant *v);
double arg_double(variant *v);
const wchar *arg_str(variant *v);
void out_ptr(variant *v, void *p);
void out_int(variant *v, int32_t i);
void out_double(variant *v, double d);

/* the Pocket Outlook application object and the categories its items use (poom.c) */
void *poom_create_app(void);
int poom_categories(char names[][64], int max);

/* windows (windows.c): a PIM database change posted to the windows that asked for it */
void pim_notify(int folder, int msg, int oid);
int PostMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam);
intptr_t SendMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam);
void *FindWindow(const char *cls, const char *title);

/* programs (system.c): starts a phone or host program; its process id, 0 when only logged */
int device_start(const char *file, const char *params);
/* the radio thread (mapi.c): incoming SMS and context-menu choices */
void radio_on(void);

#endif
