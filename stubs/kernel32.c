/*
 * stubs/kernel32.c: a replacement, written for this project, for the three INI calls that
 * CsWin32 makes to Windows' kernel32.dll (GetPrivateProfileInt, GetPrivateProfileString,
 * WritePrivateProfileString). It does the real work on "[section]" and "key=value" lines:
 * names compared without case, the default when the file, section or key is missing, and
 * writes that create the file, section or key and keep the other lines.
 * Built by gcc into libkernel32.so; Zalmevio.dll.config maps kernel32.dll to it under Mono.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

/* the whole file as a NUL-terminated string, NULL when it cannot be read */
static char *load(const char *fname)
{
	FILE *fp = fopen(fname, "rb");
	if (fp == NULL)
		return NULL;
	fseek(fp, 0, SEEK_END);
	long len = ftell(fp);
	fseek(fp, 0, SEEK_SET);
	char *s = malloc(len + 1);
	len = (long)fread(s, 1, len, fp);
	s[len] = '\0';
	fclose(fp);
	return s;
}

/* the line at p without its blanks at both ends: *b start, *n length */
static void trim(const char *p, const char *e, const char **b, int *n)
{
	while (p < e && isspace((unsigned char)*p))
		p++;
	while (e > p && isspace((unsigned char)e[-1]))
		e--;
	*b = p;
	*n = (int)(e - p);
}

/*
 * Walks the lines of s. Returns the start of the value of key in section (its length in *vlen),
 * or NULL. *secend: where the section's last non-blank line ends, or NULL when there is no such
 * section.
 */
static const char *find(const char *s, const char *section, const char *key, int *vlen, const char **secend)
{
	int insec = 0;
	*secend = NULL;
	for (const char *p = s; *p; ) {
		const char *e = strchr(p, '\n');
		if (e == NULL)
			e = p + strlen(p);
		const char *b;
		int n;
		trim(p, e, &b, &n);
		if (n > 0 && b[0] == '[') {
			const char *c = memchr(b, ']', n);
			const char *nb;
			int nn;
			trim(b + 1, c ? c : b + n, &nb, &nn);
			insec = (nn == (int)strlen(section) && strncasecmp(nb, section, nn) == 0);
			if (insec)
				*secend = *e ? e + 1 : e;
		} else if (insec && n > 0) {
			*secend = *e ? e + 1 : e;
			const char *q = memchr(b, '=', n);
			if (q != NULL) {
				const char *kb;
				int kn;
				trim(b, q, &kb, &kn);
				if (kn == (int)strlen(key) && strncasecmp(kb, key, kn) == 0) {
					const char *vb;
					trim(q + 1, b + n, &vb, vlen);
					return vb;
				}
			}
		}
		p = *e ? e + 1 : e;
	}
	return NULL;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
	char *ret, unsigned int size, const char *fname)
{
	char *s = load(fname);
	const char *v = NULL, *se;
	int n = 0;
	if (s != NULL)
		v = find(s, section, key, &n, &se);
	if (v == NULL) {
		if (def == NULL)
			def = "";
		trim(def, def + strlen(def), &v, &n);
	}
	if (size == 0) {
		free(s);
		return 0;
	}
	if ((unsigned int)n > size - 1)
		n = (int)size - 1;
	memcpy(ret, v, n);
	ret[n] = '\0';
	free(s);
	return (unsigned int)n;
}

int GetPrivateProfileInt(const char *section, const char *key, int def, const char *fname)
{
	char *s = load(fname);
	const char *v = NULL, *se;
	int n, r = def;
	if (s != NULL)
		v = find(s, section, key, &n, &se);
	if (v != NULL)
		r = (int)strtol(v, NULL, 10);
	free(s);
	return r;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *fname)
{
	char *s = load(fname);
	const char *v = NULL, *se = NULL;
	int n = 0;
	if (s == NULL)
		s = calloc(1, 1);
	v = find(s, section, key, &n, &se);
	FILE *fp = fopen(fname, "wb");
	if (fp == NULL) {
		free(s);
		return 0;
	}
	if (v != NULL) {
		/* replace the value, keep the rest */
		fwrite(s, 1, v - s, fp);
		fputs(value, fp);
		fputs(v + n, fp);
	} else if (se != NULL) {
		/* a new key at the end of its section */
		fwrite(s, 1, se - s, fp);
		if (se > s && se[-1] != '\n')
			fputc('\n', fp);
		fprintf(fp, "%s=%s\n", key, value);
		fputs(se, fp);
	} else {
		/* a new section at the end of the file */
		fputs(s, fp);
		if (*s && s[strlen(s) - 1] != '\n')
			fputc('\n', fp);
		fprintf(fp, "[%s]\n%s=%s\n", section, key, value);
	}
	fclose(fp);
	free(s);
	return 1;
}
