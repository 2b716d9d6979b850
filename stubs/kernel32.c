/*
 * 替身（stand-in）：Windows kernel32 中 GetPrivateProfileString 与 WritePrivateProfileString 两个函数，
 * 只为在 Mono 下运行本库：DllImport("kernel32") 找到与程序集同目录的 libkernel32.so。
 * 读写真实的 INI 文件：[节] 行与 键=值 行，节名与键名不分大小写；
 * 路径中的 '\' 与 Windows 一样当作分隔符；字符串按 UTF-8 原样读写。
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

/* 一次查找的结果：节的末尾（无此节为 NULL），键所在的行与它的值（无此键为 NULL） */
struct hit
{
	const char *sec_end, *line, *line_end, *val, *val_end;
};

/* 复制路径，把 '\' 换成 '/' */
static char *unix_path(const char *path)
{
	char *p = strdup(path), *c;
	for (c = p; *c; c++)
		if (*c == '\\')
			*c = '/';
	return p;
}

/* 读入整个文件；文件打不开时返回 NULL */
static char *read_all(const char *path)
{
	char *p = unix_path(path), *text;
	FILE *f = fopen(p, "rb");
	long n;
	free(p);
	if (!f)
		return NULL;
	fseek(f, 0, SEEK_END);
	n = ftell(f);
	fseek(f, 0, SEEK_SET);
	text = malloc(n + 1);
	n = (long)fread(text, 1, n, f);
	text[n] = '\0';
	fclose(f);
	return text;
}

/* 去掉 [*b, *e) 首尾的空白 */
static void trim(const char **b, const char **e)
{
	while (*b < *e && isspace((unsigned char)**b))
		(*b)++;
	while (*e > *b && isspace((unsigned char)(*e)[-1]))
		(*e)--;
}

static int same(const char *b, const char *e, const char *name)
{
	size_t n = strlen(name);
	return (size_t)(e - b) == n && strncasecmp(b, name, n) == 0;
}

/* 在 text 中找 [section] 下的 key */
static struct hit find(const char *text, const char *section, const char *key)
{
	struct hit h = { NULL, NULL, NULL, NULL, NULL };
	const char *s, *nl, *b, *e, *eq;
	int in = 0;
	for (s = text; *s; s = nl)
	{
		nl = strchr(s, '\n');
		nl = nl ? nl + 1 : s + strlen(s);
		b = s;
		e = nl;
		trim(&b, &e);
		if (b < e && *b == '[' && e[-1] == ']')
		{
			b++;
			e--;
			trim(&b, &e);
			in = same(b, e, section);
			if (in)
				h.sec_end = nl;
			continue;
		}
		if (!in || b == e)
			continue;
		h.sec_end = nl;
		eq = memchr(b, '=', e - b);
		if (eq && !h.line)
		{
			const char *kb = b, *ke = eq;
			trim(&kb, &ke);
			if (same(kb, ke, key))
			{
				h.line = s;
				h.line_end = nl;
				h.val = eq + 1;
				h.val_end = e;
				trim(&h.val, &h.val_end);
			}
		}
	}
	return h;
}

/* 把 key 的值写到 path 的 [section] 下；文件、节、键不存在时新建，已有的键换成新值 */
long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
	char *text = read_all(path), *p = unix_path(path);
	const char *t = text ? text : "";
	struct hit h = find(t, section, key);
	FILE *f = fopen(p, "wb");
	free(p);
	if (!f)
	{
		free(text);
		return 0;
	}
	if (h.line)
	{
		fwrite(t, 1, h.line - t, f);
		fprintf(f, "%s=%s\r\n", key, val);
		fputs(h.line_end, f);
	}
	else if (h.sec_end)
	{
		fwrite(t, 1, h.sec_end - t, f);
		if (h.sec_end[-1] != '\n')
			fputs("\r\n", f);
		fprintf(f, "%s=%s\r\n", key, val);
		fputs(h.sec_end, f);
	}
	else
	{
		fputs(t, f);
		if (*t && t[strlen(t) - 1] != '\n')
			fputs("\r\n", f);
		fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, val);
	}
	fclose(f);
	free(text);
	return 1;
}

/* 把 key 的值（文件、节或键不存在时为 def）拷入 buf，截到 size-1 个字符，返回拷入的长度 */
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buf, int size, const char *path)
{
	char *text = read_all(path);
	struct hit h = find(text ? text : "", section, key);
	const char *v = h.line ? h.val : (def ? def : "");
	size_t n = h.line ? (size_t)(h.val_end - h.val) : strlen(v);
	if (size <= 0)
	{
		free(text);
		return 0;
	}
	if (n > (size_t)size - 1)
		n = size - 1;
	memcpy(buf, v, n);
	buf[n] = '\0';
	free(text);
	return (int)n;
}
