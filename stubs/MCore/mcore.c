/*
 * Stand-in for the native MCore.dll, which can't be had on Linux. It reads Outlook Express 5/6
 * stores (Folders.dbx and one .dbx file per folder) and hands the MIME of each mail on to GMime 3.
 * exports.ld exports its functions under the EntryPoint names that LibWrap gives.
 */
#include <gmime/gmime.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum
{
	OMS_OK = 0, OMS_UNDEFINEDSTORAGEFILE = 1, OMS_FILENOTEXISTS = 2, OMS_NOFOLDERS = 6,
	OMS_BADSTORAGEHANDLE = 8, OMS_FOLDERNOTFOUND = 9, OMS_BADMESSAGE = 10, OMS_NOPROFILEOPEN = 11,
	OMS_NOATTACH = 13, OMS_INVALIDSTORAGEVERSION = 14, OMS_NOERROR = 0xF00
};

#define MSTRING_LENGTH 262
#define CORE_VERSION 1
#define RETURN(result) return trace(__func__, (result))

typedef struct
{
	char Name[MSTRING_LENGTH], Path[MSTRING_LENGTH], FolderFile[MSTRING_LENGTH], Comment[MSTRING_LENGTH];
	int32_t Id, ParentId, Index, MailCount;
	int64_t Size;
} FolderProp;

typedef struct
{
	char MessageID[MSTRING_LENGTH], Header[MSTRING_LENGTH], SenderName[MSTRING_LENGTH], SenderAddr[MSTRING_LENGTH];
	char RecipientNames[MSTRING_LENGTH], RecipientAddresses[MSTRING_LENGTH];
	char CC[MSTRING_LENGTH], CCNames[MSTRING_LENGTH], CCAddresses[MSTRING_LENGTH];
	char BCC[MSTRING_LENGTH], BCCNames[MSTRING_LENGTH], BCCAddresses[MSTRING_LENGTH], Subject[MSTRING_LENGTH];
	char NewsGroup, HasAttach;
	int64_t Size;
	uint32_t CreateDate[2], RecvDate[2];
} MailProp;

typedef struct
{
	char FileName[MSTRING_LENGTH];
	int32_t Number;
	int64_t Size;
} AttachProp;

/* A .dbx file read whole; GLib puts a NUL behind it, so that the strings in it end. */
typedef struct
{
	unsigned char *d;
	gsize len;
} Buf;

typedef struct
{
	char *name, *file;
	uint32_t id, parent;
} Folder;

typedef struct
{
	int open, count;
	char *dir;
	Folder *folders;
} Mailbox;

/* One mail of a messages file, its text parsed by GMime, and the attachment asked for. */
typedef struct
{
	Buf b;
	uint32_t item;
	GString *text;
	GMimeMessage *msg;
	GMimePart *part;
	GByteArray *bytes;
} Mail;

static Mailbox *boxes;
static int boxCount, debugMode, debugConsole;
static char *registerKey;

static int trace(const char *call, int result)
{
	if (debugMode && debugConsole)
		fprintf(stderr, "MCore: %s -> %d\n", call, result);
	return result;
}

static void put(char *field, const char *s)
{
	snprintf(field, MSTRING_LENGTH, "%s", s ? s : "");
}

static uint32_t u32(const Buf *b, size_t off)
{
	uint32_t v = 0;
	if (off + 4 <= b->len)
		memcpy(&v, b->d + off, 4);
	return v;
}

static unsigned byte(const Buf *b, size_t off)
{
	return off < b->len ? b->d[off] : 0;
}

static int is_dbx(const Buf *b, unsigned kind)
{
	return b->len >= 0x24BC && u32(b, 0) == 0xFE12ADCF && b->d[4] == kind;
}

/* Appends the items under the tree node at p to list: the child subtree, then each entry's item and subtree. */
static void walk(const Buf *b, uint32_t p, GArray *list)
{
	if (!p || u32(b, p) != p)
		return;
	walk(b, u32(b, p + 8), list);
	for (unsigned i = 0, n = byte(b, p + 0x11); i < n; i++)
	{
		uint32_t e = p + 0x18 + 12 * i, item = u32(b, e);
		g_array_append_val(list, item);
		walk(b, u32(b, e + 4), list);
	}
}

static GArray *items(const Buf *b)
{
	GArray *list = g_array_new(FALSE, FALSE, sizeof(uint32_t));
	walk(b, u32(b, 0xE4), list);
	return list;
}

/* Finds entry id of the indexed item at v: 1 with its direct value, 2 with the offset of its data, 0 if absent. */
static int entry(const Buf *b, uint32_t v, unsigned id, uint32_t *val)
{
	unsigned n = byte(b, v + 10);
	for (unsigned i = 0; i < n; i++)
	{
		uint32_t e = u32(b, v + 12 + 4 * i);
		if ((e & 0x7F) != id)
			continue;
		*val = e & 0x80 ? e >> 8 : v + 12 + 4 * n + (e >> 8);
		return e & 0x80 ? 1 : 2;
	}
	return 0;
}

static uint32_t value(const Buf *b, uint32_t v, unsigned id)
{
	uint32_t val;
	int kind = entry(b, v, id, &val);
	return kind == 1 ? val : kind == 2 ? u32(b, val) : 0;
}

static const char *string(const Buf *b, uint32_t v, unsigned id)
{
	uint32_t off;
	return entry(b, v, id, &off) == 2 && off < b->len ? (const char *)b->d + off : NULL;
}

static void filetime(const Buf *b, uint32_t v, unsigned id, uint32_t *date)
{
	uint32_t off;
	if (entry(b, v, id, &off) == 2)
	{
		date[0] = u32(b, off);
		date[1] = u32(b, off + 4);
	}
}

/* Joins the text of the chain of blocks that starts at p. */
static GString *mail_text(const Buf *b, uint32_t p)
{
	GString *s = g_string_new(NULL);
	for (; p && u32(b, p) == p; p = u32(b, p + 12))
	{
		uint32_t n = u32(b, p + 8);
		if (p + 16 + (size_t)n <= b->len)
			g_string_append_len(s, (const char *)b->d + p + 16, n);
	}
	return s;
}

static Mailbox *mailbox(int handle)
{
	int i = handle - OMS_NOERROR - 1;
	return i >= 0 && i < boxCount && boxes[i].open ? &boxes[i] : NULL;
}

static int load_folder(const Mailbox *box, int folder, Buf *b)
{
	if (!box->folders[folder].file)
		return 0;
	char *path = g_build_filename(box->dir, box->folders[folder].file, NULL);
	int ok = g_file_get_contents(path, (gchar **)&b->d, &b->len, NULL);
	g_free(path);
	return ok;
}

static void folder_path(const Mailbox *box, int folder, GString *s)
{
	for (int i = 0; i < box->count; i++)
	{
		if (i != folder && box->folders[i].id == box->folders[folder].parent)
		{
			folder_path(box, i, s);
			g_string_append_c(s, '/');
			break;
		}
	}
	g_string_append(s, box->folders[folder].name);
}

static int open_mail(int handle, int folder, int index, Mail *mail)
{
	Mailbox *box = mailbox(handle);
	memset(mail, 0, sizeof *mail);
	if (!box)
		return OMS_BADSTORAGEHANDLE;
	if (folder < 0 || folder >= box->count)
		return OMS_FOLDERNOTFOUND;
	if (!load_folder(box, folder, &mail->b))
		return OMS_FILENOTEXISTS;
	if (!is_dbx(&mail->b, 0xC5))
		return OMS_INVALIDSTORAGEVERSION;
	GArray *list = items(&mail->b);
	int found = index >= 0 && index < (int)list->len;
	if (found)
		mail->item = g_array_index(list, uint32_t, index);
	g_array_free(list, TRUE);
	if (!found)
		return OMS_BADMESSAGE;
	mail->text = mail_text(&mail->b, value(&mail->b, mail->item, 0x04));
	GMimeStream *stream = g_mime_stream_mem_new_with_buffer(mail->text->str, mail->text->len);
	GMimeParser *parser = g_mime_parser_new_with_stream(stream);
	mail->msg = g_mime_parser_construct_message(parser, NULL);
	g_object_unref(parser);
	g_object_unref(stream);
	return mail->msg ? OMS_OK : OMS_BADMESSAGE;
}

static void close_mail(Mail *mail)
{
	g_free(mail->b.d);
	if (mail->text)
		g_string_free(mail->text, TRUE);
	if (mail->msg)
		g_object_unref(mail->msg);
	if (mail->bytes)
		g_byte_array_unref(mail->bytes);
}

typedef struct
{
	int wanted, count;
	GMimePart *part;
} AttachSearch;

static void count_attach(GMimeObject *parent, GMimeObject *part, gpointer data)
{
	AttachSearch *search = data;
	if (GMIME_IS_PART(part) && g_mime_part_is_attachment(GMIME_PART(part)) && search->count++ == search->wanted)
		search->part = GMIME_PART(part);
}

/* Counts the mail's attachments and finds the one numbered wanted. */
static AttachSearch attachments(GMimeMessage *msg, int wanted)
{
	AttachSearch search = { wanted, 0, NULL };
	g_mime_message_foreach(msg, count_attach, &search);
	return search;
}

/* Opens the mail and decodes its attachment. */
static int open_attach(int handle, int folder, int index, int attach, Mail *mail)
{
	int result = open_mail(handle, folder, index, mail);
	if (result != OMS_OK)
		return result;
	if (!(mail->part = attachments(mail->msg, attach).part))
		return OMS_NOATTACH;
	GMimeStream *stream = g_mime_stream_mem_new();
	g_mime_data_wrapper_write_to_stream(g_mime_part_get_content(mail->part), stream);
	mail->bytes = g_mime_stream_mem_get_byte_array(GMIME_STREAM_MEM(stream));
	g_mime_stream_mem_set_owner(GMIME_STREAM_MEM(stream), FALSE);
	g_object_unref(stream);
	return OMS_OK;
}

static char *mail_body(GMimeMessage *msg)
{
	GMimeObject *body = g_mime_message_get_body(msg);
	return GMIME_IS_TEXT_PART(body) ? g_mime_text_part_get_text(GMIME_TEXT_PART(body)) : g_strdup("");
}

/* Writes the names and the addresses of list, each joined by "; ". */
static void addresses(InternetAddressList *list, char *names, char *addrs)
{
	GString *n = g_string_new(NULL), *a = g_string_new(NULL);
	for (int i = 0; i < internet_address_list_length(list); i++)
	{
		InternetAddress *address = internet_address_list_get_address(list, i);
		const char *name = internet_address_get_name(address);
		g_string_append_printf(n, "%s%s", i ? "; " : "", name ? name : "");
		g_string_append_printf(a, "%s%s", i ? "; " : "", INTERNET_ADDRESS_IS_MAILBOX(address)
			? internet_address_mailbox_get_addr(INTERNET_ADDRESS_MAILBOX(address)) : "");
	}
	put(names, n->str);
	put(addrs, a->str);
	g_string_free(n, TRUE);
	g_string_free(a, TRUE);
}

int OpenMailbox(const char *fileName)
{
	Buf b;
	if (!fileName || !*fileName)
		RETURN(OMS_UNDEFINEDSTORAGEFILE);
	if (!g_file_get_contents(fileName, (gchar **)&b.d, &b.len, NULL))
		RETURN(OMS_FILENOTEXISTS);
	int result = OMS_INVALIDSTORAGEVERSION;
	if (is_dbx(&b, 0xC6))
	{
		GArray *list = items(&b);
		result = OMS_NOFOLDERS;
		if (list->len)
		{
			g_mime_init();
			boxes = realloc(boxes, ++boxCount * sizeof *boxes);
			Mailbox *box = &boxes[boxCount - 1];
			box->open = 1;
			box->count = list->len;
			box->dir = g_path_get_dirname(fileName);
			box->folders = calloc(list->len, sizeof(Folder));
			for (int i = 0; i < box->count; i++)
			{
				uint32_t v = g_array_index(list, uint32_t, i);
				box->folders[i].id = value(&b, v, 0x00);
				box->folders[i].parent = value(&b, v, 0x01);
				box->folders[i].name = g_strdup(string(&b, v, 0x02) ?: "");
				box->folders[i].file = g_strdup(string(&b, v, 0x03));
			}
			result = OMS_NOERROR + boxCount;
		}
		g_array_free(list, TRUE);
	}
	g_free(b.d);
	RETURN(result);
}

int CloseMailbox(int handle)
{
	Mailbox *box = mailbox(handle);
	if (!box)
		RETURN(OMS_BADSTORAGEHANDLE);
	for (int i = 0; i < box->count; i++)
	{
		g_free(box->folders[i].name);
		g_free(box->folders[i].file);
	}
	free(box->folders);
	g_free(box->dir);
	box->open = 0;
	RETURN(OMS_OK);
}

int GetFolderCount(int handle)
{
	Mailbox *box = mailbox(handle);
	RETURN(box ? box->count : 0);
}

int GetFolderProp(int handle, int index, FolderProp *prop)
{
	Mailbox *box = mailbox(handle);
	memset(prop, 0, sizeof *prop);
	if (!box)
		RETURN(OMS_BADSTORAGEHANDLE);
	if (index < 0 || index >= box->count)
		RETURN(OMS_FOLDERNOTFOUND);
	Folder *folder = &box->folders[index];
	GString *path = g_string_new(NULL);
	folder_path(box, index, path);
	put(prop->Path, path->str);
	g_string_free(path, TRUE);
	put(prop->Name, folder->name);
	put(prop->FolderFile, folder->file);
	prop->Id = folder->id;
	prop->ParentId = folder->parent;
	prop->Index = index;
	Buf b;
	if (load_folder(box, index, &b))
	{
		prop->MailCount = u32(&b, 0xC4);
		prop->Size = b.len;
		g_free(b.d);
	}
	RETURN(OMS_OK);
}

int GetMailProp(int handle, int folder, int index, MailProp *prop)
{
	Mail mail;
	memset(prop, 0, sizeof *prop);
	int result = open_mail(handle, folder, index, &mail);
	if (result == OMS_OK)
	{
		GMimeMessage *msg = mail.msg;
		InternetAddressList *from = g_mime_message_get_from(msg);
		char *header = g_mime_object_get_headers(GMIME_OBJECT(msg), NULL);
		char *cc = internet_address_list_to_string(g_mime_message_get_cc(msg), NULL, FALSE);
		char *bcc = internet_address_list_to_string(g_mime_message_get_bcc(msg), NULL, FALSE);
		put(prop->MessageID, g_mime_message_get_message_id(msg));
		put(prop->Header, header);
		if (internet_address_list_length(from))
		{
			InternetAddress *sender = internet_address_list_get_address(from, 0);
			put(prop->SenderName, internet_address_get_name(sender));
			if (INTERNET_ADDRESS_IS_MAILBOX(sender))
				put(prop->SenderAddr, internet_address_mailbox_get_addr(INTERNET_ADDRESS_MAILBOX(sender)));
		}
		addresses(g_mime_message_get_to(msg), prop->RecipientNames, prop->RecipientAddresses);
		put(prop->CC, cc);
		addresses(g_mime_message_get_cc(msg), prop->CCNames, prop->CCAddresses);
		put(prop->BCC, bcc);
		addresses(g_mime_message_get_bcc(msg), prop->BCCNames, prop->BCCAddresses);
		put(prop->Subject, g_mime_message_get_subject(msg));
		prop->NewsGroup = g_mime_object_get_header(GMIME_OBJECT(msg), "Newsgroups") != NULL;
		prop->HasAttach = attachments(msg, -1).count > 0;
		prop->Size = mail.text->len;
		filetime(&mail.b, mail.item, 0x02, prop->CreateDate);
		filetime(&mail.b, mail.item, 0x12, prop->RecvDate);
		g_free(header);
		g_free(cc);
		g_free(bcc);
	}
	close_mail(&mail);
	RETURN(result);
}

int GetOEMailbox(char *path)
{
	const char *root = getenv("OE_STORE_ROOT");
	if (!root || !*root)
		RETURN(OMS_NOPROFILEOPEN);
	char *file = g_build_filename(root, "Folders.dbx", NULL);
	int result = g_file_test(file, G_FILE_TEST_IS_REGULAR) ? OMS_OK : OMS_FILENOTEXISTS;
	if (result == OMS_OK)
		put(path, file);
	g_free(file);
	RETURN(result);
}

int GetMailBodyLength(int handle, int folder, int index, int64_t *length)
{
	Mail mail;
	int result = open_mail(handle, folder, index, &mail);
	*length = 0;
	if (result == OMS_OK)
	{
		char *body = mail_body(mail.msg);
		*length = strlen(body);
		g_free(body);
	}
	close_mail(&mail);
	RETURN(result);
}

int GetMailBody(int handle, int folder, int index, char *buffer)
{
	Mail mail;
	int result = open_mail(handle, folder, index, &mail);
	if (result == OMS_OK)
	{
		char *body = mail_body(mail.msg);
		strcpy(buffer, body);
		g_free(body);
	}
	close_mail(&mail);
	RETURN(result);
}

int GetMailLength(int handle, int folder, int index, int64_t *length)
{
	Mail mail;
	int result = open_mail(handle, folder, index, &mail);
	*length = result == OMS_OK ? mail.text->len : 0;
	close_mail(&mail);
	RETURN(result);
}

int GetMail(int handle, int folder, int index, char *buffer)
{
	Mail mail;
	int result = open_mail(handle, folder, index, &mail);
	if (result == OMS_OK)
		memcpy(buffer, mail.text->str, mail.text->len + 1);
	close_mail(&mail);
	RETURN(result);
}

int GetAttachCount(int handle, int folder, int index)
{
	Mail mail;
	int count = open_mail(handle, folder, index, &mail) == OMS_OK ? attachments(mail.msg, -1).count : 0;
	close_mail(&mail);
	RETURN(count);
}

int GetAttachProp(int handle, int folder, int index, int attach, AttachProp *prop)
{
	Mail mail;
	memset(prop, 0, sizeof *prop);
	int result = open_attach(handle, folder, index, attach, &mail);
	if (result == OMS_OK)
	{
		put(prop->FileName, g_mime_part_get_filename(mail.part));
		prop->Number = attach;
		prop->Size = mail.bytes->len;
	}
	close_mail(&mail);
	RETURN(result);
}

int GetAttachLength(int handle, int folder, int index, int attach, int *length)
{
	Mail mail;
	int result = open_attach(handle, folder, index, attach, &mail);
	*length = result == OMS_OK ? (int)mail.bytes->len : 0;
	close_mail(&mail);
	RETURN(result);
}

int GetAttach(int handle, int folder, int index, int attach, unsigned char *buffer)
{
	Mail mail;
	int result = open_attach(handle, folder, index, attach, &mail);
	if (result == OMS_OK)
		memcpy(buffer, mail.bytes->data, mail.bytes->len);
	close_mail(&mail);
	RETURN(result);
}

int GetCoreVersion(void)
{
	RETURN(CORE_VERSION);
}

void SetRegisterKey(const char *key)
{
	g_free(registerKey);
	registerKey = g_strdup(key);
	trace(__func__, OMS_OK);
}

/* Stands in for the licence check, and always refuses: there is no key that it takes. */
int GetRegisterStatus(void)
{
	RETURN(FALSE);
}

void GetRegisterInfo(void)
{
	fprintf(stderr, "MCore: the core is not registered\n");
	trace(__func__, OMS_OK);
}

void SetDebugMode(int enabled)
{
	debugMode = enabled;
	trace(__func__, enabled);
}

void ShowDebugConsole(int enabled)
{
	debugConsole = enabled;
	trace(__func__, enabled);
}
