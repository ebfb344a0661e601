/*
 * Stand-in for the phone's OLE libraries (ole32, oleaut32) and the memory functions of coredll
 * (LocalAlloc and its kin): the libraries run their own interop code unchanged on top of it.
 * Every block the managed code can see comes from one arena mapped below 2 GB, because the
 * libraries keep pointers in 32-bit ints as they did on the phone. DispCallFunc calls the
 * stand-in's COM objects by v-table slot (byte offset / 4, the phone's 4-byte slots); the methods
 * read their arguments from 16-byte VARIANTs and write the HRESULT as VT_I4 into the result.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include "device.h"

/* ---- the arena: blocks of 16 << c bytes, a 16-byte header before each ---- */

#define ARENA_SIZE (512u << 20)
#define CLASSES 24

typedef struct { uint32_t cls, size, more, pad; } block;	/* more: next block freed with this one */

static unsigned char *arena, *arena_top;
static block *free_list[CLASSES];
static pthread_mutex_t arena_mutex = PTHREAD_MUTEX_INITIALIZER;

static int arena_map(void)
{
	void *p;
#ifdef MAP_32BIT
	p = mmap(NULL, ARENA_SIZE, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE | MAP_32BIT, -1, 0);
#else
	p = mmap((void *)0x10000000, ARENA_SIZE, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE, -1, 0);
#endif
	if (p == MAP_FAILED)
		return 0;
	if ((uintptr_t)p + ARENA_SIZE > 0x80000000u) {
		munmap(p, ARENA_SIZE);
		fprintf(stderr, "device: no memory below 2 GB for the arena\n");
		return 0;
	}
	arena = arena_top = p;
	return 1;
}

void *arena_alloc(size_t n)
{
	int c = 0;
	block *b = NULL;
	while (c < CLASSES && (16u << c) < n + sizeof(block))
		c++;
	pthread_mutex_lock(&arena_mutex);
	if (c < CLASSES && (arena || arena_map())) {
		if ((b = free_list[c]) != NULL)
			free_list[c] = *(block **)(b + 1);
		else if (arena_top + (16u << c) <= arena + ARENA_SIZE) {
			b = (block *)arena_top;
			arena_top += 16u << c;
		}
	}
	pthread_mutex_unlock(&arena_mutex);
	if (!b)
		return NULL;
	memset(b, 0, 16u << c);
	b->cls = c;
	b->size = (uint32_t)n;
	return b + 1;
}

void arena_free(void *p)
{
	if (!p)
		return;
	block *b = (block *)p - 1;
	uint32_t more = b->more;
	pthread_mutex_lock(&arena_mutex);
	*(block **)(b + 1) = free_list[b->cls];
	free_list[b->cls] = b;
	pthread_mutex_unlock(&arena_mutex);
	if (more)
		arena_free((void *)(uintptr_t)more);
}

void *arena_realloc(void *p, size_t n)
{
	void *q = arena_alloc(n);
	if (q && p) {
		size_t old = ((block *)p - 1)->size;
		memcpy(q, p, old < n ? old : n);
		arena_free(p);
	}
	return q;
}

void *arena_alloc_more(size_t n, void *parent)
{
	void *q = arena_alloc(n);
	if (q && parent) {
		pthread_mutex_lock(&arena_mutex);
		((block *)q - 1)->more = ((block *)parent - 1)->more;
		((block *)parent - 1)->more = (uint32_t)(uintptr_t)q;
		pthread_mutex_unlock(&arena_mutex);
	}
	return q;
}

int arena_owns(void *parent, void *child)
{
	int found = 0;
	pthread_mutex_lock(&arena_mutex);
	for (uint32_t m = ((block *)parent - 1)->more; m && !found; m = ((block *)(uintptr_t)m - 1)->more)
		found = (void *)(uintptr_t)m == child;
	pthread_mutex_unlock(&arena_mutex);
	return found;
}

/* ---- coredll and ole32 memory ---- */

void *LocalAlloc(uint32_t flags, int bytes)
{
	return arena_alloc(bytes > 0 ? (size_t)bytes : 1);
}

void *LocalFree(void *p)
{
	arena_free(p);
	return NULL;
}

void *LocalReAlloc(void *p, intptr_t bytes, int flags)
{
	return arena_realloc(p, (size_t)bytes);
}

void *CoTaskMemAlloc(int bytes)
{
	return arena_alloc(bytes > 0 ? (size_t)bytes : 1);
}

void CoTaskMemFree(void *p)
{
	arena_free(p);
}

void *CoTaskMemRealloc(void *p, int bytes)
{
	return arena_realloc(p, (size_t)bytes);
}

/* ---- BSTR: a 4-byte length in bytes, then the UTF-16 text and a NUL ---- */

static wchar *bstr_alloc(size_t units)
{
	uint32_t *b = arena_alloc(4 + 2 * (units + 1));
	if (!b)
		return NULL;
	b[0] = (uint32_t)(2 * units);
	return (wchar *)(b + 1);
}

wchar *bstr_from_utf8(const char *s)
{
	size_t n = strlen(s ? s : "") + 1;
	wchar *tmp = malloc(2 * n), *b;
	to_utf16(s ? s : "", tmp, n);
	size_t units = 0;
	while (tmp[units])
		units++;
	if ((b = bstr_alloc(units)) != NULL)
		memcpy(b, tmp, 2 * units);
	free(tmp);
	return b;
}

char *utf8_dup(const wchar *s)
{
	size_t n = 0;
	while (s && s[n])
		n++;
	char *out = malloc(4 * n + 1);
	to_utf8(s, (int)n, out, 4 * n + 1);
	return out;
}

/* Mono passes the string as UTF-8 (the phone passed UTF-16). */
wchar *SysAllocString(const char *s)
{
	return s ? bstr_from_utf8(s) : NULL;
}

int SysStringLen(const wchar *b)
{
	return b ? (int)(((const uint32_t *)b)[-1] / 2) : 0;
}

int SysFreeString(wchar *b)
{
	if (b)
		arena_free((uint32_t *)b - 1);
	return 0;
}

/* ---- GUIDs ---- */

int CoCreateGuid(unsigned char *guid)
{
	FILE *f = fopen("/dev/urandom", "rb");
	if (!f || fread(guid, 1, 16, f) != 16) {
		if (f)
			fclose(f);
		return E_FAIL;
	}
	fclose(f);
	guid[7] = (guid[7] & 0x0F) | 0x40;	/* version 4, Data3's high byte */
	guid[8] = (guid[8] & 0x3F) | 0x80;	/* RFC 4122 variant */
	return S_OK;
}

/* Compares a GUID in memory (Data1-3 little-endian) with its text form. */
int guid_eq(const unsigned char *a, const char *text)
{
	unsigned char g[16];
	unsigned int d1, d2, d3, b[8];
	sscanf(text, "%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x", &d1, &d2, &d3,
		&b[0], &b[1], &b[2], &b[3], &b[4], &b[5], &b[6], &b[7]);
	for (int i = 0; i < 4; i++)
		g[i] = (unsigned char)(d1 >> (8 * i));
	g[4] = (unsigned char)d2, g[5] = (unsigned char)(d2 >> 8);
	g[6] = (unsigned char)d3, g[7] = (unsigned char)(d3 >> 8);
	for (int i = 0; i < 8; i++)
		g[8 + i] = (unsigned char)b[i];
	return a && memcmp(a, g, 16) == 0;
}

/* ---- COM objects ---- */

static pthread_mutex_t device_mutex;
static pthread_once_t device_once = PTHREAD_ONCE_INIT;

static void device_mutex_init(void)
{
	pthread_mutexattr_t attr;
	pthread_mutexattr_init(&attr);
	pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
	pthread_mutex_init(&device_mutex, &attr);
}

void device_lock(void)
{
	pthread_once(&device_once, device_mutex_init);
	pthread_mutex_lock(&device_mutex);
}

void device_unlock(void)
{
	pthread_mutex_unlock(&device_mutex);
}

void *com_new(const com_class *cls, size_t size)
{
	com_object *o = arena_alloc(size);
	if (o) {
		o->cls = cls;
		o->refs = 1;
	}
	return o;
}

void com_addref(com_object *o)
{
	if (o)
		o->refs++;
}

void com_release(com_object *o)
{
	if (o && --o->refs == 0) {
		if (o->cls->destroy)
			o->cls->destroy(o);
		arena_free(o);
	}
}

void *arg_ptr(variant *v)
{
	if (v->vt == VT_INT || v->vt == VT_UINT || v->vt == VT_I8 || v->vt == VT_UI8)
		return (void *)(intptr_t)v->v.l;
	return (void *)(uintptr_t)v->v.u;
}

int32_t arg_int(variant *v)
{
	return v->vt == VT_I2 || v->vt == VT_BOOL ? (int16_t)v->v.i : v->v.i;
}

double arg_double(variant *v)
{
	return v->vt == VT_DATE || v->vt == VT_R8 ? v->v.d : (double)arg_int(v);
}

const wchar *arg_str(variant *v)
{
	return v->vt == VT_BSTR ? (const wchar *)(uintptr_t)v->v.u : NULL;
}

/* Pointers are written as 4 bytes: the 32-bit slot PropertyGet reads, or the low half of a zeroed
   pinned IntPtr. */
void out_ptr(variant *v, void *p)
{
	uint32_t *dst = arg_ptr(v);
	if (dst)
		*dst = (uint32_t)(uintptr_t)p;
}

void out_int(variant *v, int32_t i)
{
	int32_t *dst = arg_ptr(v);
	if (dst)
		*dst = i;
}

void out_double(variant *v, double d)
{
	double *dst = arg_ptr(v);
	if (dst)
		memcpy(dst, &d, sizeof d);
}

#define IID_IUNKNOWN "00000000-0000-0000-C000-000000000046"

int CoCreateInstance(const unsigned char *clsid, void *outer, int context, const unsigned char *iid, void **ppv)
{
	*ppv = NULL;
	if (!guid_eq(clsid, "05058F23-20BE-11d2-8F18-0000F87A4335"))
		return (int)0x80040154;	/* REGDB_E_CLASSNOTREG */
	device_lock();
	com_object *app = poom_create_app();
	if (app && !guid_eq(iid, IID_IUNKNOWN) && !app->cls->query(app, iid)) {
		com_release(app);
		app = NULL;
		device_unlock();
		return E_NOINTERFACE;
	}
	device_unlock();
	*ppv = app;
	return app ? S_OK : E_OUTOFMEMORY;
}

/* Calls slot oVft / 4 of the object; the result VARIANT gets the method's HRESULT (or, for
   AddRef and Release, the new count). */
int DispCallFunc(com_object *o, int oVft, int cc, int vt_ret, int n, const short *vts, variant **args, variant *result)
{
	int slot = oVft / 4, r;
	if (!o || !o->cls)
		return E_POINTER;
	device_lock();
	switch (slot) {
	case 0:	/* QueryInterface(riid, ppv) */
		if (n < 2)
			r = E_INVALIDARG;
		else if (guid_eq(arg_ptr(args[0]), IID_IUNKNOWN) || o->cls->query(o, arg_ptr(args[0]))) {
			com_addref(o);
			out_ptr(args[1], o);
			r = S_OK;
		} else {
			out_ptr(args[1], NULL);
			r = E_NOINTERFACE;
		}
		break;
	case 1:
		r = ++o->refs;
		break;
	case 2:
		r = o->refs - 1;
		com_release(o);
		break;
	default:
		r = o->cls->call(o, slot, args, n);
	}
	device_unlock();
	if (result) {
		memset(result, 0, sizeof *result);
		result->vt = VT_I4;
		result->v.i = r;
	}
	return S_OK;
}
