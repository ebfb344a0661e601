/*
 * Stand-in for Pocket Outlook's object model (pimstore.dll) behind the COM calls of the
 * InTheHand libraries: the application object CoCreateInstance makes for CLSID_Application,
 * the calendar, contacts, tasks and infrared folders, item collections with Find, Restrict and
 * Sort, tasks, appointments (recurrence, exceptions, meeting recipients), contacts and time zones.
 * Each COM item holds its own copy of the item's properties; Save puts the copy in the store and
 * Delete takes it out, both kept in pim.txt in the device folder and both announced to the windows
 * that opened the PIM databases for notification. A property's first letter in the table below is
 * its type: s string, d date (OLE date), i integer, b boolean.
 */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include "device.h"

enum { APPOINTMENT = 1, CONTACT = 2, TASK = 3 };
enum { CALENDAR = 9, CONTACTS = 10, TASKS = 13, INFRARED = 102 };
#define NO_DATE 949998.0	/* 1 January 4501, POOM's "no date" */

static const char *const props[] = {
	"sSubject", "sCategories", "sBody", "iSensitivity", "bReminderSet", "sReminderSoundFile", "iReminderOptions",
	"dStartDate", "dDueDate", "dDateCompleted", "iImportance", "bComplete", "bTeamTask", "dReminderTime",
	"sLocation", "dStart", "iDuration", "dEnd", "bAllDayEvent", "iBusyStatus", "iMeetingStatus",
	"iReminderMinutesBeforeStart",
	"iRecurrenceType", "dPatternStartDate", "dStartTime", "dEndTime", "dPatternEndDate", "bNoEndDate",
	"iOccurrences", "iInterval", "iDayOfWeekMask", "iDayOfMonth", "iInstance", "iRecurrenceDuration",
	"iMonthOfYear", "dOriginalDate", "bDeleted", "bIsRecurring",
	/* contact fields, in IContact's v-table order */
	"dBirthday", "dAnniversary", "sBusinessFaxNumber", "sCompanyName", "sDepartment", "sEmail1Address",
	"sMobileTelephoneNumber", "sOfficeLocation", "sPagerNumber", "sBusinessTelephoneNumber", "sJobTitle",
	"sHomeTelephoneNumber", "sEmail2Address", "sSpouse", "sEmail3Address", "sHome2TelephoneNumber",
	"sHomeFaxNumber", "sCarTelephoneNumber", "sAssistantName", "sAssistantTelephoneNumber", "sChildren",
	"sCategories", "sWebPage", "sBusiness2TelephoneNumber", "sTitle", "sFirstName", "sMiddleName",
	"sLastName", "sSuffix", "sHomeAddressStreet", "sHomeAddressCity", "sHomeAddressState",
	"sHomeAddressPostalCode", "sHomeAddressCountry", "sOtherAddressStreet", "sOtherAddressCity",
	"sOtherAddressState", "sOtherAddressPostalCode", "sOtherAddressCountry", "sBusinessAddressStreet",
	"sBusinessAddressCity", "sBusinessAddressState", "sBusinessAddressPostalCode",
	"sBusinessAddressCountry", "sRadioTelephoneNumber", "sFileAs", "sBody", "sYomiCompanyName",
	"sYomiFirstName", "sYomiLastName", "sBodyInk",
};
#define NPROPS (int)(sizeof props / sizeof *props)
#define CONTACT_FIRST 38	/* index of dBirthday */
#define RECURRENCE_FIRST 22	/* iRecurrenceType ... iMonthOfYear */
#define MAX_RECIPIENTS 32

static int prop_index(const char *name)
{
	for (int i = 0; i < NPROPS; i++)
		if (strcasecmp(props[i] + 1, name) == 0)
			return i;
	return -1;
}

/* ---- items and the store ---- */

typedef struct item {
	int oid, type, parent;	/* parent: the recurring appointment an exception belongs to */
	char *val[NPROPS];	/* as text; NULL when unset */
	int nrecip;
	char *rname[MAX_RECIPIENTS], *raddr[MAX_RECIPIENTS];
	struct item *next;
} item;

static item *store;
static int next_oid = 0x1000, loaded;
static char loaded_dir[1024];

static item *item_new(int type)
{
	item *it = calloc(1, sizeof *it);
	it->type = type;
	return it;
}

static void item_free(item *it)
{
	for (int i = 0; i < NPROPS; i++)
		free(it->val[i]);
	for (int i = 0; i < it->nrecip; i++)
		free(it->rname[i]), free(it->raddr[i]);
	free(it);
}

static item *item_copy(const item *src)
{
	item *it = item_new(src->type);
	it->oid = src->oid, it->parent = src->parent, it->nrecip = src->nrecip;
	for (int i = 0; i < NPROPS; i++)
		it->val[i] = src->val[i] ? strdup(src->val[i]) : NULL;
	for (int i = 0; i < src->nrecip; i++)
		it->rname[i] = strdup(src->rname[i]), it->raddr[i] = strdup(src->raddr[i]);
	return it;
}

static void set_text(item *it, int p, const char *text)
{
	free(it->val[p]);
	it->val[p] = text ? strdup(text) : NULL;
}

static void set_num(item *it, int p, double d)
{
	char t[64];
	snprintf(t, sizeof t, "%.17g", d);
	set_text(it, p, t);
}

static double days(int y, int m, int d)	/* OLE date of a day */
{
	y -= m <= 2;
	int era = (y >= 0 ? y : y - 399) / 400, yoe = y - era * 400;
	int doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1, doe = yoe * 365 + yoe / 4 - yoe / 100 + doy;
	return era * 146097.0 + doe - 719468 + 25569;	/* 25569: 1970-01-01 */
}

static void civil(double oa, int *y, int *m, int *d)
{
	int z = (int)floor(oa) - 25569 + 719468, era = (z >= 0 ? z : z - 146096) / 146097;
	int doe = z - era * 146097, yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
	int doy = doe - (365 * yoe + yoe / 4 - yoe / 100), mp = (5 * doy + 2) / 153;
	*d = doy - (153 * mp + 2) / 5 + 1;
	*m = mp < 10 ? mp + 3 : mp - 9;
	*y = yoe + era * 400 + (*m <= 2);
}

static double get_num(const item *it, const char *name);

/* A property's value as a number (dates as OLE dates), with the phone's defaults. */
static double get_num(const item *it, const char *name)
{
	int p = prop_index(name);
	if (strcmp(name, "End") == 0)
		return get_num(it, "Start") + get_num(it, "Duration") / 1440.0;
	if (strcmp(name, "IsRecurring") == 0)
		return it->val[prop_index("RecurrenceType")] ? -1 : 0;
	if (p >= 0 && it->val[p])
		return atof(it->val[p]);
	if (strcmp(name, "Duration") == 0 || strcmp(name, "RecurrenceDuration") == 0)
		return it->type == APPOINTMENT ? (strcmp(name, "Duration") == 0 ? 60 : get_num(it, "Duration")) : 0;
	if (strcmp(name, "PatternStartDate") == 0)
		return floor(get_num(it, it->type == TASK ? "StartDate" : "Start"));
	if (strcmp(name, "StartTime") == 0)
		return fmod(get_num(it, "Start"), 1.0);
	if (strcmp(name, "EndTime") == 0)
		return fmod(get_num(it, "End"), 1.0);
	if (strcmp(name, "Interval") == 0 || strcmp(name, "Importance") == 0)
		return 1;
	if (strcmp(name, "NoEndDate") == 0)
		return -1;
	return p >= 0 && props[p][0] == 'd' ? NO_DATE : 0;
}

static const char *get_text(const item *it, const char *name)
{
	int p = prop_index(name);
	return p >= 0 && it->val[p] ? it->val[p] : "";
}

static item *store_find(int oid)
{
	for (item *it = store; it; it = it->next)
		if (it->oid == oid)
			return it;
	return NULL;
}

static int folder_of(int type)
{
	return type == APPOINTMENT ? CALENDAR : type == CONTACT ? CONTACTS : TASKS;
}

/* ---- pim.txt: one line per item, "oid type parent" then name=value fields, tab-separated ---- */

void put_escaped(FILE *f, const char *s)
{
	for (; *s; s++)
		if (*s == '\\' || *s == '\t' || *s == '\n')
			fprintf(f, "\\%c", *s == '\t' ? 't' : *s == '\n' ? 'n' : '\\');
		else
			fputc(*s, f);
}

void unescape(char *s)
{
	char *o = s;
	for (; *s; s++)
		*o++ = *s == '\\' && s[1] ? (*++s == 't' ? '\t' : *s == 'n' ? '\n' : *s) : *s;
	*o = 0;
}

static void store_save(void)
{
	char path[1200];
	make_dirs(device_dir());
	snprintf(path, sizeof path, "%s/pim.txt", device_dir());
	FILE *f = fopen(path, "w");
	if (!f)
		return;
	for (item *it = store; it; it = it->next) {
		fprintf(f, "%d\t%d\t%d", it->oid, it->type, it->parent);
		for (int i = 0; i < NPROPS; i++)
			if (it->val[i]) {
				fprintf(f, "\t%s=", props[i] + 1);
				put_escaped(f, it->val[i]);
			}
		for (int i = 0; i < it->nrecip; i++) {
			fputs("\t@Recipient=", f);
			put_escaped(f, it->rname[i]);
			fputs("\x1f", f);
			put_escaped(f, it->raddr[i]);
		}
		fputc('\n', f);
	}
	fclose(f);
}

/* (Re)reads the store when the device folder is new to it. */
static void store_load(void)
{
	char path[1200], line[65536];
	if (loaded && strcmp(loaded_dir, device_dir()) == 0)
		return;
	while (store) {
		item *n = store->next;
		item_free(store);
		store = n;
	}
	loaded = 1;
	snprintf(loaded_dir, sizeof loaded_dir, "%s", device_dir());
	snprintf(path, sizeof path, "%s/pim.txt", device_dir());
	FILE *f = fopen(path, "r");
	item **tail = &store;
	while (f && fgets(line, sizeof line, f)) {
		line[strcspn(line, "\n")] = 0;
		char *save, *field = strtok_r(line, "\t", &save);
		item *it = item_new(0);
		it->oid = atoi(field);
		it->type = atoi(strtok_r(NULL, "\t", &save));
		it->parent = atoi(strtok_r(NULL, "\t", &save));
		while ((field = strtok_r(NULL, "\t", &save)) != NULL) {
			char *eq = strchr(field, '=');
			if (!eq)
				continue;
			*eq++ = 0;
			if (strcmp(field, "@Recipient") == 0 && it->nrecip < MAX_RECIPIENTS) {
				char *sep = strchr(eq, '\x1f');
				if (sep)
					*sep++ = 0;
				unescape(eq);
				if (sep)
					unescape(sep);
				it->rname[it->nrecip] = strdup(eq);
				it->raddr[it->nrecip++] = strdup(sep ? sep : "");
			} else if (prop_index(field) >= 0) {
				unescape(eq);
				set_text(it, prop_index(field), eq);
			}
		}
		if (it->oid >= next_oid)
			next_oid = it->oid + 1;
		*tail = it;
		tail = &it->next;
	}
	if (f)
		fclose(f);
}

static void store_put(item *copy, int msg_created)
{
	item *old = store_find(copy->oid), **pp;
	if (old) {
		for (pp = &store; *pp != old; pp = &(*pp)->next)
			;
		copy->next = old->next;
		*pp = copy;
		item_free(old);
	} else {
		copy->next = store;
		store = copy;
	}
	store_save();
	if (!copy->parent)
		pim_notify(folder_of(copy->type), old ? 0x406 : 0x401, copy->oid);
}

static void store_remove(int oid)
{
	for (item **pp = &store; *pp;) {
		item *it = *pp;
		if (it->oid == oid || it->parent == oid) {
			*pp = it->next;
			if (it->oid == oid)
				pim_notify(folder_of(it->type), 0x403, oid);
			item_free(it);
		} else
			pp = &it->next;
	}
	store_save();
}

/* ---- recurrence ---- */

static int weekday(double oa)	/* 0 = Sunday */
{
	return (((int)floor(oa) - 1) % 7 + 7) % 7;
}

/* Whether the recurring item's pattern falls on the day of oa. */
static int pattern_on(const item *it, double oa)
{
	double day = floor(oa), start = get_num(it, "PatternStartDate");
	int interval = (int)get_num(it, "Interval"), y, m, d, sy, sm, sd;
	int mask = (int)get_num(it, "DayOfWeekMask"), inst = (int)get_num(it, "Instance");
	if (!it->val[prop_index("RecurrenceType")] || day < start)
		return 0;
	if (!get_num(it, "NoEndDate") && day > floor(get_num(it, "PatternEndDate")))
		return 0;
	if (interval < 1)
		interval = 1;
	civil(day, &y, &m, &d);
	civil(start, &sy, &sm, &sd);
	int months = (y - sy) * 12 + m - sm, nth = (d - 1) / 7 + 1;
	int last = d + 7 > (int)(days(m == 12 ? y + 1 : y, m % 12 + 1, 1) - days(y, m, 1));
	int nth_ok = (mask & (1 << weekday(day))) && (nth == inst || (inst == 5 && last));
	switch ((int)get_num(it, "RecurrenceType")) {
	case 0:	/* daily */
		return (int)(day - start) % interval == 0;
	case 1:	/* weekly */
		return (mask & (1 << weekday(day))) && ((int)(day - weekday(day) - (start - weekday(start))) / 7) % interval == 0;
	case 2:	/* monthly */
		return d == (int)get_num(it, "DayOfMonth") && months % interval == 0;
	case 3:	/* the nth weekday of every interval months */
		return nth_ok && months % interval == 0;
	case 5:	/* yearly */
		return d == (int)get_num(it, "DayOfMonth") && m == (int)get_num(it, "MonthOfYear");
	case 6:	/* the nth weekday of a month each year */
		return nth_ok && m == (int)get_num(it, "MonthOfYear");
	}
	return 0;
}

/* Whether the recurring item has an occurrence on the day of oa: one of its first Occurrences, if counted. */
static int occurs_on(const item *it, double oa)
{
	int count = get_num(it, "NoEndDate") ? 0 : (int)get_num(it, "Occurrences"), n = 0;
	if (!pattern_on(it, oa))
		return 0;
	for (double day = get_num(it, "PatternStartDate"); count && n < count && day < floor(oa); day++)
		n += pattern_on(it, day);
	return !count || n < count;
}

/* ---- COM objects ---- */

typedef struct { com_object base; item *it; } item_obj;
typedef struct { com_object base; item_obj *owner; int index; } part_obj;	/* recurrence, recipient(s), exception(s) */
typedef struct {
	com_object base;
	int folder, desc, include_rec, find_pos;
	char *filter, *find, sort[64];
} coll_obj;
typedef struct { com_object base; int folder; } folder_obj;
typedef struct { com_object base; int index; } tz_obj;

static const com_class item_class, recurrence_class, recipients_class, recipient_class, exceptions_class,
	exception_class, coll_class, folder_class, tz_class, app_class;

static item_obj *item_obj_new(item *it)
{
	item_obj *o = com_new(&item_class, sizeof *o);
	if (o)
		o->it = it;
	else
		item_free(it);
	return o;
}

static void *part_new(const com_class *cls, item_obj *owner, int index)
{
	part_obj *o = com_new(cls, sizeof *o);
	if (o) {
		o->owner = owner;
		o->index = index;
		com_addref(&owner->base);
	}
	return o;
}

static void part_destroy(com_object *o)
{
	com_release(&((part_obj *)o)->owner->base);
}

static char *wide_utf8(variant *v)
{
	return utf8_dup(arg_str(v));
}

/* Writes a property into an out-pointer by its type. */
static void out_prop(variant *v, const item *it, const char *typed_name)
{
	const char *name = typed_name + 1;
	if (typed_name[0] == 's')
		out_ptr(v, bstr_from_utf8(get_text(it, name)));
	else if (typed_name[0] == 'd')
		out_double(v, get_num(it, name));
	else if (typed_name[0] == 'b')
		out_int(v, get_num(it, name) ? -1 : 0);
	else
		out_int(v, (int)get_num(it, name));
}

/* Stores an argument into a property by its type; appointments keep Start and Duration. */
static void put_prop(item *it, const char *typed_name, variant *v)
{
	const char *name = typed_name + 1;
	int p = prop_index(name);
	if (typed_name[0] == 's') {
		char *s = wide_utf8(v);
		set_text(it, p, s);
		free(s);
	} else if (strcmp(name, "End") == 0)
		set_num(it, prop_index("Duration"), round((arg_double(v) - get_num(it, "Start")) * 1440));
	else if (typed_name[0] == 'd')
		set_num(it, p, arg_double(v));
	else
		set_num(it, p, typed_name[0] == 'b' ? (arg_int(v) ? -1 : 0) : arg_int(v));
}

static const char *type_name(int type)
{
	return type == APPOINTMENT ? "appointment" : type == CONTACT ? "contact" : "task";
}

static void log_item(const char *what, const item *it)
{
	char t[512];
	snprintf(t, sizeof t, "%s %d %s", type_name(it->type), it->oid,
		it->type == CONTACT ? get_text(it, "FileAs")[0] ? get_text(it, "FileAs") : get_text(it, "LastName") : get_text(it, "Subject"));
	append_line("log.txt", what, t);
}

/* The v-table of each item interface, from slot 7 on: "<Name" a getter, ">Name" a setter,
   "!Op" a method. */
static const char *const task_slots[] = { "!ClearRecurrence", "!GetRecurrence", "<IsRecurring", "<Subject",
	"<Categories", "<StartDate", "<DueDate", "<DateCompleted", "<Importance", "<Complete", "<Sensitivity",
	"<TeamTask", "<Body", "<ReminderSet", "<ReminderSoundFile", "<ReminderTime", "<ReminderOptions",
	">Subject", ">Categories", ">StartDate", ">DueDate", ">Importance", ">Complete", ">Sensitivity",
	">TeamTask", ">Body", ">ReminderSet", ">ReminderSoundFile", ">ReminderTime", ">ReminderOptions",
	"!Save", "!Delete", "!Skip", "!Copy", "!Display", "!Oid", "!PutInk", "!GetInk", NULL };
static const char *const appointment_slots[] = { "!ClearRecurrence", "!GetRecurrence", "<IsRecurring",
	"<Subject", "<Location", "<Categories", "<Start", "<Duration", "<End", "<AllDayEvent", "<BusyStatus",
	"<Sensitivity", "<Body", "!Recipients", "<MeetingStatus", "<ReminderSet", "<ReminderSoundFile",
	"<ReminderMinutesBeforeStart", "<ReminderOptions", ">Subject", ">Location", ">Categories", ">Start",
	">Duration", ">End", ">AllDayEvent", ">BusyStatus", ">Sensitivity", ">Body", ">ReminderSet",
	">ReminderSoundFile", ">ReminderMinutesBeforeStart", ">ReminderOptions", "!Save", "!Send", "!Delete",
	"!Cancel", "!Copy", "!Display", "!Oid", "!PutInk", "!GetInk", NULL };
static const char *const contact_ops[] = { "!Save", "!Delete", "!Copy", "!Display", "!Oid", "!PutInk", "!GetInk", NULL };
#define CONTACT_FIELDS 50

static const char *slot_name(int type, int slot)
{
	const char *const *table = type == TASK ? task_slots : type == APPOINTMENT ? appointment_slots : NULL;
	static char buf[64];
	int i = slot - 7;
	if (i < 0)
		return NULL;
	if (table) {
		for (int k = 0; k <= i; k++)
			if (!table[k])
				return NULL;
		return table[i];
	}
	if (i < 2 * CONTACT_FIELDS) {
		snprintf(buf, sizeof buf, "%c%s", i < CONTACT_FIELDS ? '<' : '>', props[CONTACT_FIRST + i % CONTACT_FIELDS] + 1);
		return buf;
	}
	i -= 2 * CONTACT_FIELDS;
	return i < 7 ? contact_ops[i] : NULL;
}

static int item_query(com_object *o, const unsigned char *iid)
{
	int type = ((item_obj *)o)->it->type;
	return guid_eq(iid, type == APPOINTMENT ? "5B43F691-202C-11d2-8F18-0000F87A4335"
		: type == CONTACT ? "7F804E40-2010-11d2-8F18-0000F87A4335" : "37C78CE0-202C-11d2-8F18-0000F87A4335");
}

static void item_destroy(com_object *o)
{
	item_free(((item_obj *)o)->it);
}

/* Moves a recurring task on to its next occurrence. */
static void skip_occurrence(item *it)
{
	double start = get_num(it, "PatternStartDate"), day = start + 1;
	while (day < start + 3700 && !occurs_on(it, day))
		day++;
	if (day >= start + 3700)
		return;
	double due = get_num(it, "DueDate") - get_num(it, "StartDate");
	if (!get_num(it, "NoEndDate") && get_num(it, "Occurrences") > 0)
		set_num(it, prop_index("Occurrences"), get_num(it, "Occurrences") - 1);	/* one fewer to come */
	set_num(it, prop_index("PatternStartDate"), day);
	set_num(it, prop_index("StartDate"), day);
	set_num(it, prop_index("DueDate"), day + due);
}

/* BodyInk as a CEBLOB {count, 32-bit pointer}, kept in hex. */
static void ink(item *it, uint32_t *blob, int put)
{
	int p = prop_index("BodyInk");
	const char *hex = get_text(it, "BodyInk");
	unsigned char *bytes;
	if (put) {
		char *text = malloc(2 * blob[0] + 1);
		bytes = (unsigned char *)(uintptr_t)blob[1];
		for (uint32_t i = 0; i < blob[0] && bytes; i++)
			sprintf(text + 2 * i, "%02x", bytes[i]);
		text[bytes ? 2 * blob[0] : 0] = 0;
		set_text(it, p, text);
		free(text);
		return;
	}
	blob[0] = (uint32_t)strlen(hex) / 2;
	bytes = blob[0] ? LocalAlloc(0x40, (int)blob[0]) : NULL;
	for (uint32_t i = 0; i < blob[0]; i++)
		sscanf(hex + 2 * i, "%2hhx", &bytes[i]);
	blob[1] = (uint32_t)(uintptr_t)bytes;
}

static int item_call(com_object *o, int slot, variant **a, int n)
{
	item_obj *io = (item_obj *)o;
	item *it = io->it;
	const char *name = slot_name(it->type, slot);
	if (!name)
		return E_NOTIMPL;
	if (name[0] == '<' || name[0] == '>') {
		int p = prop_index(name + 1);
		if (p < 0 || n < 1)
			return E_INVALIDARG;
		if (name[0] == '<')
			out_prop(a[0], it, props[p]);
		else
			put_prop(it, props[p], a[0]);
		return S_OK;
	}
	name++;
	if (strcmp(name, "Save") == 0) {
		if (!it->oid)
			it->oid = next_oid++;
		store_put(item_copy(it), 1);
	} else if (strcmp(name, "Delete") == 0) {
		if (it->parent) {	/* an occurrence: deleting it is an exception */
			set_num(it, prop_index("Deleted"), -1);
			if (!it->oid)
				it->oid = next_oid++;
			store_put(item_copy(it), 1);
		} else if (it->oid)
			store_remove(it->oid);
		it->oid = 0;
	} else if (strcmp(name, "Copy") == 0) {
		item *c = item_copy(it);
		c->oid = 0;
		out_ptr(a[0], item_obj_new(c));
	} else if (strcmp(name, "Display") == 0 || strcmp(name, "Send") == 0 || strcmp(name, "Cancel") == 0) {
		char what[64];
		snprintf(what, sizeof what, "%s", name);
		for (int i = 0; strcmp(name, "Display") && i < it->nrecip; i++)
			append_line("log.txt", strcmp(name, "Send") ? "  cancel to" : "  request to", it->raddr[i]);
		log_item(what, it);
	} else if (strcmp(name, "Oid") == 0)
		out_int(a[0], it->oid);
	else if (strcmp(name, "ClearRecurrence") == 0)
		for (int i = RECURRENCE_FIRST; i < RECURRENCE_FIRST + 13; i++)
			set_text(it, i, NULL);
	else if (strcmp(name, "GetRecurrence") == 0)
		out_ptr(a[0], part_new(&recurrence_class, io, 0));
	else if (strcmp(name, "Recipients") == 0)
		out_ptr(a[0], part_new(&recipients_class, io, 0));
	else if (strcmp(name, "Skip") == 0)
		skip_occurrence(it);
	else if (n > 0)
		ink(it, arg_ptr(a[0]), strcmp(name, "PutInk") == 0);
	return S_OK;
}

static const com_class item_class = { item_query, item_call, item_destroy };

/* ---- recurrence pattern, exceptions, recipients ---- */

static const char *const recurrence_fields[] = { "iRecurrenceType", "dPatternStartDate", "dStartTime",
	"dEndTime", "dPatternEndDate", "bNoEndDate", "iOccurrences", "iInterval", "iDayOfWeekMask",
	"iDayOfMonth", "iInstance", "iRecurrenceDuration", "iMonthOfYear" };

static int none_query(com_object *o, const unsigned char *iid)
{
	return 0;
}

/* An occurrence of a recurring appointment: an exception already stored for that day, or a new one. */
static item_obj *occurrence(item *master, double day)
{
	for (item *it = store; it; it = it->next)
		if (it->parent == master->oid && floor(get_num(it, "OriginalDate")) == floor(day))
			return get_num(it, "Deleted") ? NULL : item_obj_new(item_copy(it));
	if (!master->oid || !occurs_on(master, day))
		return NULL;
	item *it = item_copy(master);
	it->oid = 0;
	it->parent = master->oid;
	for (int i = RECURRENCE_FIRST; i < RECURRENCE_FIRST + 13; i++)
		set_text(it, i, NULL);
	set_num(it, prop_index("Start"), floor(day) + fmod(get_num(master, "Start"), 1.0));
	set_num(it, prop_index("OriginalDate"), floor(day) + fmod(get_num(master, "Start"), 1.0));
	return item_obj_new(it);
}

static int recurrence_call(com_object *o, int slot, variant **a, int n)
{
	item_obj *owner = ((part_obj *)o)->owner;
	int i = slot - 7;
	if (n < 1)
		return E_INVALIDARG;
	if (i >= 0 && i < 26) {
		const char *f = recurrence_fields[i % 13];
		if (i < 13)
			out_prop(a[0], owner->it, f);
		else
			put_prop(owner->it, f, a[0]);
		if (i == 17 || i == 19)	/* PatternEndDate, Occurrences: the pattern ends */
			set_num(owner->it, prop_index("NoEndDate"), 0);
	} else if (slot == 33)
		out_ptr(a[0], part_new(&exceptions_class, owner, 0));
	else if (slot == 35 && n >= 2) {
		out_ptr(a[1], occurrence(owner->it, arg_double(a[0])));	/* NULL: no occurrence that day */
	} else
		return E_NOTIMPL;
	return S_OK;
}

/* The n-th (1-based) exception of the owner's series. */
static item *exception_at(item_obj *owner, int index)
{
	for (item *it = store; it; it = it->next)
		if (owner->it->oid && it->parent == owner->it->oid && --index == 0)
			return it;
	return NULL;
}

static int exceptions_call(com_object *o, int slot, variant **a, int n)
{
	part_obj *p = (part_obj *)o;
	int count = 0;
	while (exception_at(p->owner, count + 1))
		count++;
	if (slot == 7 && n >= 2) {	/* Item(index, out) */
		if (!exception_at(p->owner, arg_int(a[0])))
			return E_INVALIDARG;
		out_ptr(a[1], part_new(&exception_class, p->owner, arg_int(a[0])));
	} else if (slot == 8 && n >= 1)
		out_int(a[0], count);
	else
		return E_NOTIMPL;
	return S_OK;
}

static int exception_call(com_object *o, int slot, variant **a, int n)
{
	part_obj *p = (part_obj *)o;
	item *ex = exception_at(p->owner, p->index);
	if (!ex || n < 1)
		return E_FAIL;
	if (slot == 7)
		out_ptr(a[0], get_num(ex, "Deleted") ? NULL : item_obj_new(item_copy(ex)));
	else if (slot == 8)
		out_double(a[0], get_num(ex, "OriginalDate"));
	else if (slot == 9)
		out_int(a[0], get_num(ex, "Deleted") ? -1 : 0);
	else
		return E_NOTIMPL;
	return S_OK;
}

static int recipients_call(com_object *o, int slot, variant **a, int n)
{
	part_obj *p = (part_obj *)o;
	item *it = p->owner->it;
	if (slot == 7 && n >= 2) {	/* Add(name, out recipient) */
		if (it->nrecip == MAX_RECIPIENTS)
			return E_OUTOFMEMORY;
		it->rname[it->nrecip] = wide_utf8(a[0]);
		it->raddr[it->nrecip] = strdup("");
		out_ptr(a[1], part_new(&recipient_class, p->owner, ++it->nrecip));
	} else if (slot == 8 && n >= 2) {	/* Item(index, out) */
		int i = arg_int(a[0]);
		if (i < 1 || i > it->nrecip)
			return E_INVALIDARG;
		out_ptr(a[1], part_new(&recipient_class, p->owner, i));
	} else if (slot == 9 && n >= 1) {	/* Remove(index) */
		int i = arg_int(a[0]) - 1;
		if (i < 0 || i >= it->nrecip)
			return E_INVALIDARG;
		free(it->rname[i]), free(it->raddr[i]);
		memmove(it->rname + i, it->rname + i + 1, (it->nrecip - i - 1) * sizeof(char *));
		memmove(it->raddr + i, it->raddr + i + 1, (it->nrecip - i - 1) * sizeof(char *));
		it->nrecip--;
	} else if (slot == 10 && n >= 1)
		out_int(a[0], it->nrecip);
	else
		return E_NOTIMPL;
	return S_OK;
}

static int recipient_call(com_object *o, int slot, variant **a, int n)
{
	part_obj *p = (part_obj *)o;
	item *it = p->owner->it;
	int i = p->index - 1;
	if (i >= it->nrecip || n < 1)
		return E_FAIL;
	if (slot == 7) {
		free(it->raddr[i]);
		it->raddr[i] = wide_utf8(a[0]);
	} else if (slot == 8 || slot == 9)
		out_ptr(a[0], bstr_from_utf8(slot == 8 ? it->raddr[i] : it->rname[i]));
	else
		return E_NOTIMPL;
	return S_OK;
}

static const com_class recurrence_class = { none_query, recurrence_call, part_destroy };
static const com_class exceptions_class = { none_query, exceptions_call, part_destroy };
static const com_class exception_class = { none_query, exception_call, part_destroy };
static const com_class recipients_class = { none_query, recipients_call, part_destroy };
static const com_class recipient_class = { none_query, recipient_call, part_destroy };

/* ---- collections: the folder's items that pass the filter, in sort order ---- */

/* A restriction value as a number: dates as "MM/DD/YYYY[ HH:MM]" or "YYYY-MM-DD[ HH:MM]". */
static double parse_value(const char *v, char type)
{
	int a, b, c, h = 0, mi = 0;
	if (type == 'b')
		return strcasecmp(v, "true") == 0 || (atoi(v) != 0) ? -1 : 0;
	if (type != 'd')
		return atof(v);
	if (sscanf(v, "%d-%d-%d %d:%d", &a, &b, &c, &h, &mi) >= 3)
		return days(a, b, c) + (h * 60 + mi) / 1440.0;
	if (sscanf(v, "%d/%d/%d %d:%d", &a, &b, &c, &h, &mi) >= 3)
		return days(c, a, b) + (h * 60 + mi) / 1440.0;
	return atof(v);
}

/* "[Prop] op value" terms joined by AND / OR, evaluated left to right. */
static int matches(const item *it, const char *filter)
{
	int result = 1, join_or = 0;
	const char *s = filter;
	while (s && *s) {
		char name[64], op[3] = "", value[512] = "";
		while (*s == ' ')
			s++;
		if (*s != '[' || sscanf(s + 1, "%63[^]]", name) != 1)
			return 0;
		s = strchr(s, ']') + 1;
		while (*s == ' ')
			s++;
		for (int k = 0; k < 2 && strchr("<>=", *s); k++)
			op[k] = *s++;
		while (*s == ' ')
			s++;
		if (*s == '"') {
			const char *e = strchr(s + 1, '"');
			snprintf(value, sizeof value, "%.*s", (int)(e ? e - s - 1 : (long)strlen(s + 1)), s + 1);
			s = e ? e + 1 : s + strlen(s);
		} else {
			size_t l = strcspn(s, " ");
			snprintf(value, sizeof value, "%.*s", (int)l, s);
			s += l;
		}
		int p = prop_index(name), c;
		if (p < 0)
			return 0;
		if (props[p][0] == 's')
			c = strcasecmp(get_text(it, name), value);
		else {
			double x = get_num(it, name), y = parse_value(value, props[p][0]);
			c = x < y ? -1 : x > y;
		}
		int ok = strcmp(op, "=") == 0 ? c == 0 : strcmp(op, "<>") == 0 ? c != 0 : strcmp(op, "<") == 0 ? c < 0
			: strcmp(op, ">") == 0 ? c > 0 : strcmp(op, "<=") == 0 ? c <= 0 : strcmp(op, ">=") == 0 ? c >= 0 : 0;
		result = join_or ? result || ok : result && ok;
		while (*s == ' ')
			s++;
		join_or = strncasecmp(s, "OR ", 3) == 0;
		if (join_or || strncasecmp(s, "AND ", 4) == 0)
			s += join_or ? 3 : 4;
		else if (*s)
			return 0;
	}
	return result;
}

static const char *sort_key;
static int sort_desc;

static int compare_items(const void *x, const void *y)
{
	const item *a = *(item *const *)x, *b = *(item *const *)y;
	int p = prop_index(sort_key), c = 0;
	if (p >= 0 && props[p][0] == 's')
		c = strcasecmp(get_text(a, sort_key), get_text(b, sort_key));
	else if (p >= 0)
		c = get_num(a, sort_key) < get_num(b, sort_key) ? -1 : get_num(a, sort_key) > get_num(b, sort_key);
	if (sort_desc)
		c = -c;
	return c ? c : a->oid - b->oid;
}

/* The collection's items; the caller frees the array. */
static item **list_items(coll_obj *c, int *count)
{
	int n = 0, type = c->folder == CALENDAR ? APPOINTMENT : c->folder == CONTACTS ? CONTACT : c->folder == TASKS ? TASK : 0;
	for (item *it = store; it; it = it->next)
		n++;
	item **list = malloc((n + 1) * sizeof *list);
	n = 0;
	for (item *it = store; it; it = it->next)
		if (it->type == type && !it->parent && (!c->filter || matches(it, c->filter)))
			list[n++] = it;
	sort_key = c->sort;
	sort_desc = c->desc;
	qsort(list, n, sizeof *list, compare_items);
	*count = n;
	return list;
}

static coll_obj *coll_new(int folder, const char *filter)
{
	coll_obj *c = com_new(&coll_class, sizeof *c);
	if (c) {
		c->folder = folder;
		c->filter = filter ? strdup(filter) : NULL;
	}
	return c;
}

static void coll_destroy(com_object *o)
{
	free(((coll_obj *)o)->filter);
	free(((coll_obj *)o)->find);
}

static int coll_call(com_object *o, int slot, variant **a, int n)
{
	coll_obj *c = (coll_obj *)o;
	int count, hr = S_OK;
	item **list = list_items(c, &count);
	if (n < 1 && slot != 12)
		hr = E_INVALIDARG;
	else if (slot == 7) {	/* Add */
		item *it = item_new(c->folder == CALENDAR ? APPOINTMENT : c->folder == CONTACTS ? CONTACT : TASK);
		if (it->type == APPOINTMENT) {
			time_t now = time(NULL);
			set_num(it, prop_index("Start"), ceil((now / 86400.0 + 25569) * 24) / 24);
		}
		out_ptr(a[0], item_obj_new(it));
	} else if (slot == 8)
		out_int(a[0], count);
	else if (slot == 9 || slot == 10) {	/* Find(restriction, out) / FindNext(out) */
		variant *out = a[slot == 9 ? 1 : 0];
		if (slot == 9) {
			char *r = wide_utf8(a[0]);
			free(c->find);
			c->find = r;
			c->find_pos = 0;
		}
		while (c->find_pos < count && !matches(list[c->find_pos], c->find ? c->find : ""))
			c->find_pos++;
		out_ptr(out, c->find_pos < count ? item_obj_new(item_copy(list[c->find_pos++])) : NULL);
	} else if (slot == 11 && n >= 2) {	/* Item(index, out), 1-based */
		int i = arg_int(a[0]);
		if (i < 1 || i > count)
			hr = E_INVALIDARG;
		else
			out_ptr(a[1], item_obj_new(item_copy(list[i - 1])));
	} else if (slot == 12) {	/* Remove(index) */
		int i = n > 0 ? arg_int(a[0]) : 0;
		if (i < 1 || i > count)
			hr = E_INVALIDARG;
		else
			store_remove(list[i - 1]->oid);
	} else if (slot == 13 && n >= 2) {	/* Restrict(restriction, out) */
		char *r = wide_utf8(a[0]), *both = malloc(strlen(r) + (c->filter ? strlen(c->filter) : 0) + 8);
		sprintf(both, c->filter ? "%s AND %s" : "%s%s", c->filter ? c->filter : r, c->filter ? r : "");
		coll_obj *rc = coll_new(c->folder, both);
		if (rc) {
			memcpy(rc->sort, c->sort, sizeof rc->sort);
			rc->desc = c->desc;
		}
		out_ptr(a[1], rc);
		free(r), free(both);
	} else if (slot == 14 && n >= 2) {	/* Sort("[Prop]", descending) */
		char *s = wide_utf8(a[0]);
		snprintf(c->sort, sizeof c->sort, "%.*s", (int)strcspn(s + (s[0] == '['), "]"), s + (s[0] == '['));
		c->desc = arg_int(a[1]) != 0;
		free(s);
	} else if (slot == 15)
		out_int(a[0], c->include_rec ? -1 : 0);
	else if (slot == 16)
		c->include_rec = arg_int(a[0]) != 0;
	else
		hr = E_NOTIMPL;
	free(list);
	return hr;
}

static const com_class coll_class = { none_query, coll_call, coll_destroy };

/* ---- folders; the infrared folder gathers items and beams them ---- */

static int beam_oids[64], beam_count;

static int folder_call(com_object *o, int slot, variant **a, int n)
{
	folder_obj *f = (folder_obj *)o;
	if (slot == 7 && n >= 1)
		out_ptr(a[0], coll_new(f->folder == INFRARED ? 0 : f->folder, NULL));
	else if (slot == 8 && n >= 1)
		out_int(a[0], f->folder == CALENDAR ? APPOINTMENT : f->folder == CONTACTS ? CONTACT : TASK);
	else if (slot == 10 && n >= 2 && f->folder == INFRARED) {	/* AddItemToInfraredFolder(type, item) */
		com_object *io = arg_ptr(a[1]);
		if (!io || io->cls != &item_class || beam_count == 64)
			return E_INVALIDARG;
		if (!((item_obj *)io)->it->oid)
			return E_FAIL;
		beam_oids[beam_count++] = ((item_obj *)io)->it->oid;
	} else if (slot == 11 && f->folder == INFRARED) {	/* SendToInfrared */
		for (int i = 0; i < beam_count; i++)
			if (store_find(beam_oids[i]))
				log_item("Beam", store_find(beam_oids[i]));
		beam_count = 0;
	} else
		return E_NOTIMPL;
	return S_OK;
}

static const com_class folder_class = { none_query, folder_call, NULL };

/* ---- time zones, by the phone's time zone index ---- */

static const struct zone {
	int index, bias, std_month, std_instance, dst_month, dst_instance;
	const char *std_name, *dst_name;
} zones[] = {
	{ 0, 720, 0, 0, 0, 0, "Dateline Standard Time", "Dateline Standard Time" },
	{ 1, 660, 0, 0, 0, 0, "Samoa Standard Time", "Samoa Standard Time" },
	{ 2, 600, 0, 0, 0, 0, "Hawaiian Standard Time", "Hawaiian Standard Time" },
	{ 4, 480, 11, 1, 3, 2, "Pacific Standard Time", "Pacific Daylight Time" },
	{ 35, 300, 11, 1, 3, 2, "Eastern Standard Time", "Eastern Daylight Time" },
	{ 85, 0, 10, 5, 3, 5, "GMT Standard Time", "GMT Daylight Time" },
	{ 110, -60, 10, 5, 3, 5, "W. Europe Standard Time", "W. Europe Daylight Time" },
	{ 210, -480, 0, 0, 0, 0, "China Standard Time", "China Standard Time" },
};

static int tz_call(com_object *o, int slot, variant **a, int n)
{
	const struct zone *z = &zones[((tz_obj *)o)->index];
	int dst = z->dst_month != 0, daylight = slot >= 17;
	if (n < 1 || slot < 7 || slot > 22)
		return E_NOTIMPL;
	switch (slot < 11 ? slot : daylight ? slot - 6 : slot) {
	case 7: out_int(a[0], z->bias); break;
	case 8: out_int(a[0], dst ? -1 : 0); break;
	case 9: case 10: out_int(a[0], 0); break;	/* changes are relative (the nth weekday) */
	case 11: out_int(a[0], daylight && dst ? -60 : 0); break;
	case 12: out_ptr(a[0], bstr_from_utf8(daylight ? z->dst_name : z->std_name)); break;
	case 13: out_double(a[0], dst ? 2.0 / 24 : 0); break;	/* 02:00 */
	case 14: out_int(a[0], dst ? 1 : 0); break;	/* Sunday */
	case 15: out_int(a[0], daylight ? z->dst_instance : z->std_instance); break;
	case 16: out_int(a[0], daylight ? z->dst_month : z->std_month); break;
	}
	return S_OK;
}

static const com_class tz_class = { none_query, tz_call, NULL };

/* ---- the application ---- */

static int app_call(com_object *o, int slot, variant **a, int n)
{
	switch (slot) {
	case 7:	/* Logon(hwnd) */
		store_load();
		return S_OK;
	case 8:	/* Logoff */
		return S_OK;
	case 10:	/* GetDefaultFolder(type, out) */
		if (n < 2 || (arg_int(a[0]) != CALENDAR && arg_int(a[0]) != CONTACTS && arg_int(a[0]) != TASKS && arg_int(a[0]) != INFRARED))
			return E_INVALIDARG;
		folder_obj *f = com_new(&folder_class, sizeof *f);
		if (f)
			f->folder = arg_int(a[0]);
		out_ptr(a[1], f);
		return f ? S_OK : E_OUTOFMEMORY;
	case 11:	/* CreateItem(type, out) */
		if (n < 2 || arg_int(a[0]) < APPOINTMENT || arg_int(a[0]) > TASK)
			return E_INVALIDARG;
		coll_obj *c = coll_new(folder_of(arg_int(a[0])), NULL);
		if (!c)
			return E_OUTOFMEMORY;
		int hr = coll_call(&c->base, 7, a + 1, 1);
		com_release(&c->base);
		return hr;
	case 12:	/* GetItemFromOid(oid, out) */
		if (n < 2)
			return E_INVALIDARG;
		store_load();
		item *it = store_find(arg_int(a[0]));
		out_ptr(a[1], it ? item_obj_new(item_copy(it)) : NULL);
		return it ? S_OK : E_INVALIDARG;
	case 19:	/* ReceiveFromInfrared: nothing is in range */
		append_line("log.txt", "ReceiveFromInfrared", "no sender in range");
		return (int)0x80004004;	/* E_ABORT */
	case 21:	/* GetTimeZoneFromIndex(index, out) */
		if (n < 2)
			return E_INVALIDARG;
		for (size_t i = 0; i < sizeof zones / sizeof *zones; i++)
			if (zones[i].index == arg_int(a[0])) {
				tz_obj *t = com_new(&tz_class, sizeof *t);
				if (t)
					t->index = (int)i;
				out_ptr(a[1], t);
				return S_OK;
			}
		out_ptr(a[1], NULL);
		return E_INVALIDARG;
	}
	return E_NOTIMPL;
}

static const com_class app_class = { none_query, app_call, NULL };

void *poom_create_app(void)
{
	store_load();
	return com_new(&app_class, sizeof(com_object));
}

/* The category names the items use, for the categories database (cedb in system.c). */
int poom_categories(char names[][64], int max)
{
	int n = 0;
	store_load();
	for (item *it = store; it; it = it->next) {
		char cats[1024], *save;
		snprintf(cats, sizeof cats, "%s", get_text(it, "Categories"));
		for (char *c = strtok_r(cats, ",;", &save); c; c = strtok_r(NULL, ",;", &save)) {
			while (*c == ' ')
				c++;
			int seen = !*c;
			for (int i = 0; i < n && !seen; i++)
				seen = strcasecmp(names[i], c) == 0;
			if (!seen && n < max)
				snprintf(names[n++], 64, "%s", c);
		}
	}
	return n;
}
