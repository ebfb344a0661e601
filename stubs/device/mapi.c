/*
 * Stand-in for the phone's messaging store (cemapi.dll): MAPI memory, the session, its two message
 * stores ("SMS" and the e-mail account "ActiveSync", each with Inbox, Outbox, Sent Items, Deleted
 * Items and Drafts), tables, folders and messages with their properties and recipients, kept in
 * sms.txt in the device folder. Also the phone's radio: a text file dropped into the folder
 * "incoming" of the device folder (first line the sender's number, then the text) is an SMS that
 * arrives; it is stored in the SMS Inbox and run through the interception rules that the
 * libraries wrote into the registry (HKLM\SOFTWARE\Microsoft\Inbox\Rules in Mono's registry): a
 * matching rule's window "MAPIMessageIntercept_<id>" gets the message's entry id (WM_COPYDATA),
 * or its Command is started. Likewise a file dropped into "menu" (first line a context-menu
 * extension's text, then item oids, one a line) is the user choosing that extension in Pocket
 * Outlook's context menu: its window "MenuExtension_<id>" gets the chosen items, or its Command is
 * started. Property values hold 32-bit pointers, as on the phone (SPropValue is 16 bytes).
 */
#include <dirent.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include "device.h"

#define PT_LONG 0x0003
#define PT_BOOLEAN 0x000B
#define PT_ERROR 0x000A
#define PT_UNICODE 0x001F
#define PT_BINARY 0x0102
#define MAPI_E_NOT_FOUND ((int)0x8004010F)
#define MAPI_W_ERRORS_RETURNED 0x00040380
#define PR_ENTRYID 0x0FFF0102
#define PR_PARENT_ENTRYID 0x0E090102
#define PR_DISPLAY_NAME 0x3001001F
#define PR_SUBJECT 0x0037001F
#define PR_MESSAGE_CLASS 0x001A001F
#define PR_SENDER_EMAIL_ADDRESS 0x0C1F001F
#define PR_EMAIL_ADDRESS 0x3003001F
#define PR_ADDRTYPE 0x3002001F
#define PR_RECIPIENT_TYPE 0x0C150003
#define MESSAGE_MOVE 1
#define WM_COPYDATA 0x4A

enum { E_STORE = 1, E_FOLDER = 2, E_MESSAGE = 3 };
static const char *const store_names[] = { "", "SMS", "ActiveSync" };
static const char *const folder_names[] = { "Inbox", "Outbox", "Sent Items", "Deleted Items", "Drafts" };
/* the store properties naming its folders, in folder_names' order */
static const uint32_t folder_props[] = { 0x81060102, 0x35E20102, 0x35E40102, 0x35E30102, 0x81040102 };

#define MAX_PROPS 24
#define MAX_RECIPS 8

typedef struct { uint32_t tag; char *text; } mprop;	/* text: UTF-8, a number, or hex bytes */
typedef struct { int n; mprop p[MAX_PROPS]; } plist;
typedef struct msg {
	int id, folder;	/* folder: store * 16 + index in folder_names */
	plist props;
	int nrecip;
	plist recip[MAX_RECIPS];
	struct msg *next;
} msg;

static msg *messages;
static int next_id = 1, loaded;
static char loaded_dir[1024];

/* ---- MAPI memory ---- */

int MAPIAllocateBuffer(int size, void **out)
{
	*out = arena_alloc(size > 0 ? (size_t)size : 1);
	return *out ? S_OK : E_OUTOFMEMORY;
}

int MAPIAllocateMore(int size, void *parent, void **out)
{
	*out = arena_alloc_more(size > 0 ? (size_t)size : 1, parent);
	return *out ? S_OK : E_OUTOFMEMORY;
}

int MAPIFreeBuffer(void *p)
{
	arena_free(p);
	return S_OK;
}

/* An SRowSet: cRows, then rows of {pad, cValues, lpProps}; property arrays that were allocated
   with the row set (MAPIAllocateMore) go with it. */
void FreeProws(uint32_t *rows)
{
	if (!rows)
		return;
	for (uint32_t i = 0; i < rows[0]; i++) {
		void *props = (void *)(uintptr_t)rows[3 + 3 * i];
		if (props && !arena_owns(rows, props))
			arena_free(props);
	}
	arena_free(rows);
}

/* ---- properties ---- */

static const char *plist_get(const plist *l, uint32_t tag)
{
	for (int i = 0; i < l->n; i++)
		if (l->p[i].tag == tag)
			return l->p[i].text;
	return NULL;
}

static void plist_set(plist *l, uint32_t tag, const char *text)
{
	for (int i = 0; i < l->n; i++)
		if (l->p[i].tag == tag) {
			free(l->p[i].text);
			l->p[i].text = strdup(text);
			return;
		}
	if (l->n < MAX_PROPS) {
		l->p[l->n].tag = tag;
		l->p[l->n++].text = strdup(text);
	}
}

static void plist_copy(plist *dst, const plist *src)
{
	dst->n = 0;
	for (int i = 0; i < src->n; i++)
		plist_set(dst, src->p[i].tag, src->p[i].text);
}

static void plist_free(plist *l)
{
	for (int i = 0; i < l->n; i++)
		free(l->p[i].text);
	l->n = 0;
}

static void entry_id_hex(int kind, int id, char *out)
{
	unsigned char b[8] = { (unsigned char)kind, 0, 0, 0 };
	memcpy(b + 4, &id, 4);
	for (int i = 0; i < 8; i++)
		sprintf(out + 2 * i, "%02x", b[i]);
}

static int parse_entry_id(const unsigned char *b, int cb, int *id)
{
	if (!b || cb != 8)
		return 0;
	memcpy(id, b + 4, 4);
	return b[0];
}

/* Writes one SPropValue at v from text by the tag's type; strings and bytes go with parent. */
static void write_prop(unsigned char *v, uint32_t tag, const char *text, void *parent)
{
	memset(v, 0, 16);
	if (!text) {
		tag = (tag & 0xFFFF0000) | PT_ERROR;
		int32_t e = MAPI_E_NOT_FOUND;
		memcpy(v + 8, &e, 4);
	} else if ((tag & 0xFFFF) == PT_UNICODE) {
		size_t n = strlen(text) + 1;
		wchar *w = arena_alloc_more(2 * n, parent);
		to_utf16(text, w, n);
		uint32_t p = (uint32_t)(uintptr_t)w;
		memcpy(v + 8, &p, 4);
	} else if ((tag & 0xFFFF) == PT_BINARY) {
		uint32_t cb = (uint32_t)strlen(text) / 2;
		unsigned char *b = arena_alloc_more(cb ? cb : 1, parent);
		for (uint32_t i = 0; i < cb; i++)
			sscanf(text + 2 * i, "%2hhx", &b[i]);
		uint32_t p = (uint32_t)(uintptr_t)b;
		memcpy(v + 8, &cb, 4);
		memcpy(v + 12, &p, 4);
	} else {
		int32_t i = atoi(text);
		memcpy(v + 8, &i, 4);
	}
	memcpy(v, &tag, 4);
}

/* Reads one SPropValue into text (malloc'd); NULL for a type the stand-in keeps not. */
static char *read_prop(const unsigned char *v, uint32_t *tag)
{
	uint32_t p, cb;
	int32_t i;
	char *text;
	memcpy(tag, v, 4);
	memcpy(&p, v + 8, 4);
	switch (*tag & 0xFFFF) {
	case PT_UNICODE:
		return utf8_dup((const wchar *)(uintptr_t)p);
	case PT_BINARY:
		memcpy(&cb, v + 8, 4);
		memcpy(&p, v + 12, 4);
		text = malloc(2 * cb + 1);
		for (uint32_t k = 0; k < cb; k++)
			sprintf(text + 2 * k, "%02x", ((unsigned char *)(uintptr_t)p)[k]);
		text[2 * cb] = 0;
		return text;
	case PT_LONG:
	case PT_BOOLEAN:
		memcpy(&i, v + 8, 4);
		text = malloc(16);
		snprintf(text, 16, "%d", (*tag & 0xFFFF) == PT_BOOLEAN ? (int16_t)i : i);
		return text;
	}
	return NULL;
}

/* ---- sms.txt: "id folder" then tag=value fields; recipients' fields as R<n>.tag=value ---- */

static void save_messages(void)
{
	char path[1200];
	make_dirs(device_dir());
	snprintf(path, sizeof path, "%s/sms.txt", device_dir());
	FILE *f = fopen(path, "w");
	if (!f)
		return;
	for (msg *m = messages; m; m = m->next) {
		fprintf(f, "%d\t%d", m->id, m->folder);
		for (int r = -1; r < m->nrecip; r++) {
			plist *l = r < 0 ? &m->props : &m->recip[r];
			for (int i = 0; i < l->n; i++) {
				if (r < 0)
					fprintf(f, "\t%08x=", l->p[i].tag);
				else
					fprintf(f, "\tR%d.%08x=", r, l->p[i].tag);
				put_escaped(f, l->p[i].text);
			}
		}
		fputc('\n', f);
	}
	fclose(f);
}

static void free_msg(msg *m)
{
	plist_free(&m->props);
	for (int r = 0; r < m->nrecip; r++)
		plist_free(&m->recip[r]);
	free(m);
}

static void load_messages(void)
{
	char path[1200], line[65536];
	if (loaded && strcmp(loaded_dir, device_dir()) == 0)
		return;
	while (messages) {
		msg *n = messages->next;
		free_msg(messages);
		messages = n;
	}
	loaded = 1;
	snprintf(loaded_dir, sizeof loaded_dir, "%s", device_dir());
	snprintf(path, sizeof path, "%s/sms.txt", device_dir());
	FILE *f = fopen(path, "r");
	msg **tail = &messages;
	while (f && fgets(line, sizeof line, f)) {
		line[strcspn(line, "\n")] = 0;
		char *save, *field = strtok_r(line, "\t", &save);
		msg *m = calloc(1, sizeof *m);
		m->id = atoi(field);
		m->folder = atoi(strtok_r(NULL, "\t", &save));
		while ((field = strtok_r(NULL, "\t", &save)) != NULL) {
			int r = -1;
			unsigned int tag;
			char *eq = strchr(field, '=');
			if (!eq)
				continue;
			*eq++ = 0;
			unescape(eq);
			if (field[0] == 'R' && sscanf(field, "R%d.%x", &r, &tag) == 2 && r >= 0 && r < MAX_RECIPS) {
				if (r >= m->nrecip)
					m->nrecip = r + 1;
				plist_set(&m->recip[r], tag, eq);
			} else if (sscanf(field, "%x", &tag) == 1)
				plist_set(&m->props, tag, eq);
		}
		if (m->id >= next_id)
			next_id = m->id + 1;
		*tail = m;
		tail = &m->next;
	}
	if (f)
		fclose(f);
}

static msg *find_msg(int id)
{
	for (msg *m = messages; m; m = m->next)
		if (m->id == id)
			return m;
	return NULL;
}

static msg *copy_msg(const msg *src)
{
	msg *m = calloc(1, sizeof *m);
	m->id = src->id, m->folder = src->folder, m->nrecip = src->nrecip;
	plist_copy(&m->props, &src->props);
	for (int r = 0; r < src->nrecip; r++)
		plist_copy(&m->recip[r], &src->recip[r]);
	return m;
}

/* Puts a copy of m in the store, in place of the message with its id. */
static void store_msg(const msg *m)
{
	msg *c = copy_msg(m), **pp = &messages;
	while (*pp && (*pp)->id != m->id)
		pp = &(*pp)->next;
	if (*pp) {
		c->next = (*pp)->next;
		free_msg(*pp);
	}
	*pp = c;
	save_messages();
}

static void remove_msg(int id)
{
	for (msg **pp = &messages; *pp; pp = &(*pp)->next)
		if ((*pp)->id == id) {
			msg *m = *pp;
			*pp = m->next;
			free_msg(m);
			break;
		}
	save_messages();
}

/* ---- COM objects ---- */

typedef struct { com_object base; int kind, id; msg *m; } mapi_obj;	/* session, store, folder or message */
typedef struct {
	com_object base;
	int kind, id, pos, ncols;	/* kind: the stores, a folder's contents or a message's recipients */
	uint32_t cols[16];
	mapi_obj *owner;
} table_obj;

static const com_class session_class, store_class, folder_class, message_class, table_class;

static int none_query(com_object *o, const unsigned char *iid)
{
	return 0;
}

static void mapi_destroy(com_object *o)
{
	if (((mapi_obj *)o)->m)
		free_msg(((mapi_obj *)o)->m);
}

static mapi_obj *mapi_new(const com_class *cls, int kind, int id)
{
	mapi_obj *o = com_new(cls, sizeof *o);
	if (o)
		o->kind = kind, o->id = id;
	return o;
}

/* The rows of a table, as property lists built into rows[] (the caller frees them). */
static int table_rows(table_obj *t, plist *rows, int max)
{
	int n = 0;
	char hex[17];
	memset(rows, 0, max * sizeof *rows);
	if (t->kind == E_STORE)
		for (int s = 1; s <= 2 && n < max; s++, n++) {
			plist_set(&rows[n], PR_DISPLAY_NAME, store_names[s]);
			entry_id_hex(E_STORE, s, hex);
			plist_set(&rows[n], PR_ENTRYID, hex);
		}
	else if (t->kind == E_FOLDER) {
		for (msg *m = messages; m && n < max; m = m->next)
			if (m->folder == t->id) {
				entry_id_hex(E_MESSAGE, m->id, hex);
				plist_set(&rows[n], PR_ENTRYID, hex);
				plist_set(&rows[n++], PR_SUBJECT, plist_get(&m->props, PR_SUBJECT) ? plist_get(&m->props, PR_SUBJECT) : "");
			}
	} else
		for (int r = 0; r < t->owner->m->nrecip && n < max; r++)
			plist_copy(&rows[n++], &t->owner->m->recip[r]);
	return n;
}

static int table_call(com_object *o, int slot, variant **a, int n)
{
	table_obj *t = (table_obj *)o;
	static plist rows[256];
	int count = table_rows(t, rows, 256), hr = S_OK;
	if (slot == 7 && n >= 1) {	/* SetColumns(SPropTagArray) */
		uint32_t *tags = arg_ptr(a[0]);
		t->ncols = tags && tags[0] <= 16 ? (int)tags[0] : 0;
		for (int i = 0; i < t->ncols; i++)
			t->cols[i] = tags[1 + i];
	} else if (slot == 9 && n >= 2)	/* GetRowCount */
		out_int(a[1], count);
	else if (slot == 10 && n >= 2) {	/* SeekRow(origin, rows) */
		t->pos = (arg_int(a[0]) == 0 ? 0 : t->pos) + arg_int(a[1]);
		if (t->pos < 0)
			t->pos = 0;
	} else if (slot == 19 && n >= 3) {	/* QueryRows(count, flags, out SRowSet) */
		int want = arg_int(a[0]), got = 0;
		if (want > count - t->pos)
			want = count - t->pos;
		if (want < 0)
			want = 0;
		uint32_t *set = arena_alloc(4 + 12 * (size_t)(want ? want : 1));
		for (; got < want; got++, t->pos++) {
			plist *row = &rows[t->pos];
			int nv = t->ncols ? t->ncols : row->n;
			unsigned char *props = arena_alloc_more(16 * (size_t)(nv ? nv : 1), set);
			for (int c = 0; c < nv; c++) {
				uint32_t tag = t->ncols ? t->cols[c] : row->p[c].tag;
				write_prop(props + 16 * c, tag, plist_get(row, tag), set);
			}
			set[2 + 3 * got] = (uint32_t)nv;
			set[3 + 3 * got] = (uint32_t)(uintptr_t)props;
		}
		set[0] = (uint32_t)got;
		out_ptr(a[2], set);
	} else
		hr = E_NOTIMPL;
	for (int i = 0; i < count; i++)
		plist_free(&rows[i]);
	return hr;
}

static table_obj *table_new(int kind, int id, mapi_obj *owner)
{
	table_obj *t = com_new(&table_class, sizeof *t);
	if (t) {
		t->kind = kind, t->id = id, t->owner = owner;
		if (owner)
			com_addref(&owner->base);
	}
	return t;
}

static void table_destroy(com_object *o)
{
	if (((table_obj *)o)->owner)
		com_release(&((table_obj *)o)->owner->base);
}

/* The value of a property of a store, folder or message (into buf when computed). */
static const char *prop_of(mapi_obj *o, uint32_t tag, char *buf)
{
	if (o->kind == E_MESSAGE) {
		if (tag == PR_ENTRYID && o->m->id) {
			entry_id_hex(E_MESSAGE, o->m->id, buf);
			return buf;
		}
		if (tag == PR_PARENT_ENTRYID) {
			entry_id_hex(E_FOLDER, o->m->folder, buf);
			return buf;
		}
		return plist_get(&o->m->props, tag);
	}
	if (tag == PR_ENTRYID) {
		entry_id_hex(o->kind, o->id, buf);
		return buf;
	}
	if (tag == PR_DISPLAY_NAME)
		return o->kind == E_STORE ? store_names[o->id] : folder_names[o->id % 16];
	for (int k = 0; o->kind == E_STORE && k < 5; k++)
		if (tag == folder_props[k]) {
			entry_id_hex(E_FOLDER, o->id * 16 + k, buf);
			return buf;
		}
	return NULL;
}

static int get_props(mapi_obj *o, variant **a, int n)
{
	uint32_t *tags = n >= 4 ? arg_ptr(a[0]) : NULL, all[MAX_PROPS + 1];
	char buf[64];
	int missing = 0;
	if (n < 4)
		return E_INVALIDARG;
	if (!tags && o->kind == E_MESSAGE) {
		all[0] = (uint32_t)o->m->props.n;
		for (int i = 0; i < o->m->props.n; i++)
			all[1 + i] = o->m->props.p[i].tag;
		tags = all;
	}
	if (!tags)
		return E_INVALIDARG;
	unsigned char *values = arena_alloc(16 * (size_t)(tags[0] ? tags[0] : 1));
	for (uint32_t i = 0; i < tags[0]; i++) {
		const char *text = prop_of(o, tags[1 + i], buf);
		missing |= !text;
		write_prop(values + 16 * i, tags[1 + i], text, values);
	}
	out_int(a[2], (int32_t)tags[0]);
	out_ptr(a[3], values);
	return missing ? MAPI_W_ERRORS_RETURNED : S_OK;
}

static mapi_obj *open_entry(const unsigned char *id, int cb)
{
	int k, kind = parse_entry_id(id, cb, &k);
	msg *m;
	if (kind == E_STORE && k >= 1 && k <= 2)
		return mapi_new(&store_class, E_STORE, k);
	if (kind == E_FOLDER && k / 16 >= 1 && k / 16 <= 2 && k % 16 < 5)
		return mapi_new(&folder_class, E_FOLDER, k);
	if (kind == E_MESSAGE && (m = find_msg(k)) != NULL) {
		mapi_obj *o = mapi_new(&message_class, E_MESSAGE, k);
		if (o)
			o->m = copy_msg(m);
		return o;
	}
	return NULL;
}

static int session_call(com_object *o, int slot, variant **a, int n)
{
	mapi_obj *found;
	switch (slot) {
	case 4:	/* GetMsgStoresTable(flags, out) */
		if (n < 2)
			return E_INVALIDARG;
		out_ptr(a[1], table_new(E_STORE, 0, NULL));
		return S_OK;
	case 5:	/* OpenMsgStore(ui, cb, entry id, iface, flags, out) */
	case 9:	/* OpenEntry(cb, entry id, iface, flags, out type, out) */
		if (n < 6)
			return E_INVALIDARG;
		found = slot == 5 ? open_entry(arg_ptr(a[2]), arg_int(a[1])) : open_entry(arg_ptr(a[1]), arg_int(a[0]));
		if (slot == 9)
			out_int(a[4], found ? found->kind == E_STORE ? 1 : found->kind == E_FOLDER ? 3 : 5 : 0);
		out_ptr(a[5], found);
		return found ? S_OK : MAPI_E_NOT_FOUND;
	case 17:	/* Logoff */
		return S_OK;
	}
	return E_NOTIMPL;
}

/* An ENTRYLIST {cValues, lpbin}: SBINARY {cb, lpb} each, pointers 32-bit. */
static int entry_list(const uint32_t *list, int i, int *id)
{
	const uint32_t *bin = (const uint32_t *)(uintptr_t)list[1] + 2 * i;
	return parse_entry_id((const unsigned char *)(uintptr_t)bin[1], (int)bin[0], id);
}

static int folder_call(com_object *o, int slot, variant **a, int n)
{
	mapi_obj *f = (mapi_obj *)o;
	const uint32_t *list;
	int id;
	switch (slot) {
	case 5:
		return get_props(f, a, n);
	case 14:	/* GetContentsTable(flags, out) */
		if (n < 2)
			return E_INVALIDARG;
		out_ptr(a[1], table_new(E_FOLDER, f->id, NULL));
		return S_OK;
	case 19:	/* CreateMessage(iid, flags, out) */
		if (n < 3)
			return E_INVALIDARG;
		mapi_obj *m = mapi_new(&message_class, E_MESSAGE, 0);
		if (!m)
			return E_OUTOFMEMORY;
		m->m = calloc(1, sizeof *m->m);
		m->m->folder = f->id;
		out_ptr(a[2], m);
		return S_OK;
	case 20:	/* CopyMessages(list, iface, destination, ui, progress, flags) */
	case 21:	/* DeleteMessages(list, ui, progress, flags) */
		if (n < 4 || !(list = arg_ptr(a[0])))
			return E_INVALIDARG;
		for (uint32_t i = 0; i < list[0]; i++) {
			msg *m;
			if (entry_list(list, (int)i, &id) != E_MESSAGE || !(m = find_msg(id)) || m->folder != f->id)
				return MAPI_E_NOT_FOUND;
			if (slot == 21) {
				remove_msg(id);
				continue;
			}
			mapi_obj *dest = arg_ptr(a[2]);
			if (!dest || dest->base.cls != &folder_class)
				return E_INVALIDARG;
			if (arg_int(a[5]) & MESSAGE_MOVE) {
				m->folder = dest->id;
				save_messages();
			} else {
				m = copy_msg(m);
				m->id = next_id++;
				m->folder = dest->id;
				store_msg(m);
				free_msg(m);
			}
		}
		return S_OK;
	}
	return E_NOTIMPL;
}

static int message_call(com_object *o, int slot, variant **a, int n)
{
	mapi_obj *mo = (mapi_obj *)o;
	msg *m = mo->m;
	switch (slot) {
	case 4:	/* SaveChanges */
		if (!m->id)
			m->id = next_id++;
		mo->id = m->id;
		store_msg(m);
		return S_OK;
	case 5:
		return get_props(mo, a, n);
	case 8:	/* SetProps(count, SPropValue[], problems) */
		if (n < 2)
			return E_INVALIDARG;
		for (int i = 0; i < arg_int(a[0]); i++) {
			uint32_t tag;
			char *text = read_prop((unsigned char *)arg_ptr(a[1]) + 16 * i, &tag);
			if (text)
				plist_set(&m->props, tag, text);
			free(text);
		}
		return S_OK;
	case 18:	/* GetRecipientTable(flags, out) */
		if (n < 2)
			return E_INVALIDARG;
		out_ptr(a[1], table_new(E_MESSAGE, m->id, mo));
		return S_OK;
	case 19:	/* ModifyRecipients(flags, ADRLIST): entries {pad, cValues, rgPropVals} after cEntries */
		if (n < 2 || !arg_ptr(a[1]))
			return E_INVALIDARG;
		uint32_t *adr = arg_ptr(a[1]);
		if (!(arg_int(a[0]) & 2))	/* without MODRECIP_ADD the list replaces the recipients */
			while (m->nrecip > 0)
				plist_free(&m->recip[--m->nrecip]);
		for (uint32_t i = 0; i < adr[0] && m->nrecip < MAX_RECIPS; i++) {
			plist *r = &m->recip[m->nrecip++];
			unsigned char *props = (unsigned char *)(uintptr_t)adr[3 + 3 * i];
			for (uint32_t k = 0; k < adr[2 + 3 * i]; k++) {
				uint32_t tag;
				char *text = read_prop(props + 16 * k, &tag);
				if (text)
					plist_set(r, tag, text);
				free(text);
			}
		}
		return S_OK;
	}
	return E_NOTIMPL;
}

static int store_call(com_object *o, int slot, variant **a, int n)
{
	return slot == 5 ? get_props((mapi_obj *)o, a, n) : E_NOTIMPL;
}

static const com_class session_class = { none_query, session_call, NULL };
static const com_class store_class = { none_query, store_call, NULL };
static const com_class folder_class = { none_query, folder_call, NULL };
static const com_class message_class = { none_query, message_call, mapi_destroy };
static const com_class table_class = { none_query, table_call, table_destroy };

static void *radio(void *arg);
static pthread_once_t radio_once = PTHREAD_ONCE_INIT;

static void radio_start(void)
{
	pthread_t t;
	if (pthread_create(&t, NULL, radio, NULL) == 0)
		pthread_detach(t);
}

/* The radio runs once messaging or a message window is first used. */
void radio_on(void)
{
	pthread_once(&radio_once, radio_start);
}

int MAPIInitialize(void *init)
{
	radio_on();
	return S_OK;
}

int MAPIUninitialize(void)
{
	return S_OK;
}

int MAPILogonEx(int ui, void *profile, void *password, void *flags, void **session)
{
	device_lock();
	load_messages();
	*session = mapi_new(&session_class, 0, 0);
	device_unlock();
	return *session ? S_OK : E_OUTOFMEMORY;
}

int MAPI_RefreshRuleClients(void)
{
	return S_OK;	/* the radio reads the rules for each message that arrives */
}

int MailDisplayMessage(const unsigned char *entry_id, int cb)
{
	char hex[128] = "";
	for (int i = 0; i < cb && i < 60; i++)
		sprintf(hex + 2 * i, "%02x", entry_id[i]);
	append_line("log.txt", "MailDisplayMessage", hex);
	return S_OK;
}

/* ---- the radio: incoming SMS and the context-menu handler ---- */

/* A value from a key's values.xml in Mono's registry; "" when absent. */
static void reg_value(const char *key_dir, const char *name, char *out, size_t size)
{
	char path[1800], buf[8192], pattern[300];
	snprintf(path, sizeof path, "%s/values.xml", key_dir);
	FILE *f = fopen(path, "r");
	size_t n = f ? fread(buf, 1, sizeof buf - 1, f) : 0;
	if (f)
		fclose(f);
	buf[n] = 0;
	out[0] = 0;
	snprintf(pattern, sizeof pattern, "name=\"%s\"", name);
	char *v = strstr(buf, pattern), *start, *end;
	if (!v || !(start = strchr(v, '>')) || !(end = strstr(start, "</value>")))
		return;
	size_t o = 0;
	for (char *p = start + 1; p < end && o + 1 < size; p++) {
		static const char *const ents[][2] = { { "&amp;", "&" }, { "&lt;", "<" }, { "&gt;", ">" }, { "&quot;", "\"" }, { "&apos;", "'" } };
		int e = 0;
		while (e < 5 && strncmp(p, ents[e][0], strlen(ents[e][0])))
			e++;
		out[o++] = e < 5 ? ents[e][1][0] : *p;
		if (e < 5)
			p += strlen(ents[e][0]) - 1;
	}
	out[o] = 0;
}

static void registry_key(const char *sub, char *out, size_t size)
{
	const char *root = getenv("MONO_REGISTRY_PATH");
	snprintf(out, size, "%s/LocalMachine/%s", root && *root ? root : "/etc/mono/registry", sub);
}

/* Whether a condition key (MessageFilter, AccountFilter) lets the field values pass. */
static int condition_passes(const char *key, const char *body, const char *sender, const char *account)
{
	char prop[64], value[1024], match[16], cs[16];
	reg_value(key, "", prop, sizeof prop);
	reg_value(key, "Value", value, sizeof value);
	reg_value(key, "MatchType", match, sizeof match);
	reg_value(key, "CaseSensitive", cs, sizeof cs);
	if (!prop[0] && !value[0])
		return 1;
	const char *field = strcmp(prop, "Body") == 0 ? body : strcmp(prop, "Sender") == 0 ? sender : account;
	size_t lf = strlen(field), lv = strlen(value);
	int (*cmp)(const char *, const char *, size_t) = atoi(cs) ? strncmp : strncasecmp;
	switch (atoi(match)) {
	case 0:
		return lf == lv && cmp(field, value, lv) == 0;
	case 1:
		for (size_t i = 0; i + lv <= lf; i++)
			if (cmp(field + i, value, lv) == 0)
				return 1;
		return 0;
	default:
		return lf >= lv && cmp(field, value, lv) == 0;
	}
}

static void *send_copydata(void *arg)
{
	void **a = arg;
	SendMessage(a[0], WM_COPYDATA, 0, (intptr_t)a[1]);
	return NULL;
}

/* Hands data to the window titled prefix+id (WM_COPYDATA, from a thread of its own that ends with
   the message, as the radio's thread never ends), else starts the key's Command. */
static void deliver(const char *key, const char *prefix, const char *id, int data_type, const void *data, int size)
{
	char title[300], command[1024], params[1024];
	snprintf(title, sizeof title, "%s%s", prefix, id);
	void *hwnd = FindWindow(NULL, title);
	if (hwnd) {
		/* COPYDATASTRUCT as the managed code reads it: dwData, cbData, then a pointer */
		unsigned char *cds = arena_alloc(16 + (size_t)size);
		uint32_t p = (uint32_t)(uintptr_t)(cds + 16);
		memcpy(cds, &data_type, 4);
		memcpy(cds + 4, &size, 4);
		memcpy(cds + 8, &p, 4);
		memcpy(cds + 16, data, (size_t)size);
		void *args[2] = { hwnd, cds };
		pthread_t t;
		if (pthread_create(&t, NULL, send_copydata, args) == 0)
			pthread_join(t, NULL);
		arena_free(cds);
		append_line("log.txt", "  delivered to", title);
		return;
	}
	reg_value(key, "Command", command, sizeof command);
	reg_value(key, "Params", params, sizeof params);
	if (command[0] && device_start(command, params) > 0)
		append_line("log.txt", "  started", command);
}

static void sms_arrived(const char *sender, const char *text)
{
	msg m = { 0 };
	char dir[1200], key[1600], hex[17];
	device_lock();
	load_messages();
	m.id = next_id++;
	m.folder = 16;	/* SMS Inbox */
	plist_set(&m.props, PR_SUBJECT, text);
	plist_set(&m.props, PR_MESSAGE_CLASS, "IPM.SMSText");
	plist_set(&m.props, PR_SENDER_EMAIL_ADDRESS, sender);
	m.nrecip = 1;
	plist_set(&m.recip[0], PR_DISPLAY_NAME, sender);
	plist_set(&m.recip[0], PR_EMAIL_ADDRESS, sender);
	plist_set(&m.recip[0], PR_ADDRTYPE, "SMS");
	plist_set(&m.recip[0], PR_RECIPIENT_TYPE, "1");
	store_msg(&m);
	device_unlock();
	append_line("log.txt", "SMS received from", sender);
	unsigned char entry[8] = { E_MESSAGE };
	memcpy(entry + 4, &m.id, 4);
	entry_id_hex(E_MESSAGE, m.id, hex);
	registry_key("software/microsoft/inbox/rules", dir, sizeof dir);
	DIR *d = opendir(dir);
	for (struct dirent *e; d && (e = readdir(d)) != NULL;) {
		if (e->d_name[0] == '.')
			continue;
		char filter[1700], account[1700];
		snprintf(key, sizeof key, "%s/%s", dir, e->d_name);
		snprintf(filter, sizeof filter, "%s/messagefilter", key);
		snprintf(account, sizeof account, "%s/accountfilter", key);
		if (condition_passes(filter, text, sender, "SMS") && condition_passes(account, text, sender, "SMS")) {
			append_line("log.txt", "  rule", e->d_name);
			deliver(key, "MAPIMessageIntercept_", e->d_name, 0, entry, 8);
		}
	}
	if (d)
		closedir(d);
	plist_free(&m.props);
	plist_free(&m.recip[0]);
}

/* The user chose the extension with this text on the items (8-byte records, the oid at +4). */
static void menu_chosen(const char *text, const int *oids, int count)
{
	char dir[1200], key[1600], name[512], menu[16];
	registry_key("software/inthehand/menuextensions", dir, sizeof dir);
	DIR *d = opendir(dir);
	for (struct dirent *e; d && (e = readdir(d)) != NULL;) {
		if (e->d_name[0] == '.')
			continue;
		snprintf(key, sizeof key, "%s/%s", dir, e->d_name);
		reg_value(key, "", name, sizeof name);
		reg_value(key, "Menu", menu, sizeof menu);
		if (strcmp(name, text) != 0)
			continue;
		int32_t *records = calloc((size_t)count ? (size_t)count : 1, 8);
		for (int i = 0; i < count; i++)
			records[2 * i + 1] = oids[i];
		append_line("log.txt", "Menu chosen", text);
		deliver(key, "MenuExtension_", e->d_name, atoi(menu), records, 8 * count);
		free(records);
	}
	if (d)
		closedir(d);
}

/* Each file in <device folder>/<sub> once, then removed. */
static void pick_up(const char *sub, int is_menu)
{
	char dir[1200], path[1500], first[512], rest[4096];
	snprintf(dir, sizeof dir, "%s/%s", device_dir(), sub);
	DIR *d = opendir(dir);
	for (struct dirent *e; d && (e = readdir(d)) != NULL;) {
		if (e->d_name[0] == '.')
			continue;
		snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
		FILE *f = fopen(path, "r");
		if (!f)
			continue;
		size_t n = 0;
		first[0] = rest[0] = 0;
		if (fgets(first, sizeof first, f))
			n = fread(rest, 1, sizeof rest - 1, f);
		rest[n] = 0;
		fclose(f);
		unlink(path);
		first[strcspn(first, "\r\n")] = 0;
		if (n && rest[n - 1] == '\n')
			rest[n - 1] = 0;
		if (!is_menu)
			sms_arrived(first, rest);
		else {
			int oids[256], count = 0;
			for (char *p = rest, *end; *p && count < 256; p = end) {
				oids[count] = (int)strtol(p, &end, 10);
				if (end == p)
					break;
				count++;
			}
			menu_chosen(first, oids, count);
		}
	}
	if (d)
		closedir(d);
}

static void *radio(void *arg)
{
	for (;;) {
		pick_up("incoming", 0);
		pick_up("menu", 1);
		usleep(200000);
	}
	return NULL;
}
