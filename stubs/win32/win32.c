/* Stand-in for the parts of Windows' ole32, user32 and shell32 that the Ftp4Elo Client calls, for Mono off Windows.
   The build makes it into libole32.so, libuser32.so and libshell32.so beside each built assembly.
   Class objects live in this process only: a client in the same process reaches them through CoGetClassObject. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint8_t bytes[16]; } GUID;
typedef struct IUnknown IUnknown;
struct IUnknown
{
	struct
	{
		int32_t (*QueryInterface)(IUnknown *self, const GUID *iid, void **object);
		uint32_t (*AddRef)(IUnknown *self);
		uint32_t (*Release)(IUnknown *self);
	} *vtbl;
};

#define MAX_CLASSES 64
static struct { GUID clsid; IUnknown *factory; } classes[MAX_CLASSES];
static int class_count;

int32_t CoInitializeSecurity(void *sd, int32_t auth_count, void *auth, void *reserved1, uint32_t authn_level,
	uint32_t imp_level, void *auth_list, uint32_t capabilities, void *reserved3)
{
	return 0;
}

int32_t CoRegisterClassObject(const GUID *clsid, IUnknown *factory, uint32_t context, uint32_t flags, uint32_t *cookie)
{
	if (class_count == MAX_CLASSES)
		return (int32_t)0x8007000E; /* E_OUTOFMEMORY */
	factory->vtbl->AddRef(factory);
	classes[class_count].clsid = *clsid;
	classes[class_count].factory = factory;
	*cookie = ++class_count;
	return 0;
}

/* the newest registration of the class wins */
int32_t CoGetClassObject(const GUID *clsid, uint32_t context, void *server_info, const GUID *iid, void **object)
{
	for (int i = class_count - 1; i >= 0; i--)
		if (memcmp(&classes[i].clsid, clsid, sizeof(GUID)) == 0)
			return classes[i].factory->vtbl->QueryInterface(classes[i].factory, iid, object);
	*object = NULL;
	return (int32_t)0x80040154; /* REGDB_E_CLASSNOTREG */
}

/* there are no Win32 windows to find */
void *FindWindow(const char *class_name, const char *window_name)
{
	return NULL;
}

/* Splits by Windows' rules: white space separates, quotes group, 2n backslashes before a quote give n and the
   quote groups, 2n+1 give n and a literal quote, other backslashes are literal. One block, freed with free(). */
uint16_t **CommandLineToArgvW(const uint16_t *command_line, int32_t *argc)
{
	size_t length = 0;
	while (command_line[length])
		length++;
	size_t max_args = length / 2 + 2;
	uint16_t **argv = malloc(max_args * sizeof *argv + (length + max_args) * sizeof **argv);
	if (!argv)
		return NULL;
	uint16_t *out = (uint16_t *)(argv + max_args);
	const uint16_t *p = command_line;
	int32_t count = 0;
	for (;;)
	{
		while (*p == ' ' || *p == '\t')
			p++;
		if (!*p)
			break;
		argv[count++] = out;
		int quoted = 0;
		while (*p && (quoted || (*p != ' ' && *p != '\t')))
		{
			size_t slashes = 0;
			while (p[slashes] == '\\')
				slashes++;
			if (p[slashes] != '"')
			{
				*out++ = *p++;
				continue;
			}
			for (size_t i = 0; i < slashes / 2; i++)
				*out++ = '\\';
			if (slashes % 2)
				*out++ = '"';
			else
				quoted = !quoted;
			p += slashes + 1;
		}
		*out++ = 0;
	}
	argv[count] = NULL;
	*argc = count;
	return argv;
}
