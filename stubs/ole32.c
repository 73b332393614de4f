/*
 * Stand-in for the Windows COM runtime (ole32.dll), which these machines lack: only what the
 * interop library, Mono's COM interop and the property-sheet stand-in call. Class factories are
 * kept by CLSID for CoCreateInstance, and a native connection point for one interface id keeps
 * the advised sinks and raises the page-change events on them.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { void **vtbl; } Unknown;
typedef HRESULT (*QueryInterfaceFn)(Unknown *, const GUID *, void **);
typedef uint32_t (*RefCountFn)(Unknown *);
typedef HRESULT (*CreateInstanceFn)(Unknown *, Unknown *, const GUID *, void **);
typedef HRESULT (*PageChangingFn)(Unknown *, int32_t, int16_t *);
typedef HRESULT (*PageChangedFn)(Unknown *, int32_t);

#define S_OK 0
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define CONNECT_E_NOCONNECTION ((HRESULT)0x80040200)

static const GUID IID_IUnknown = { 0, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IClassFactory = { 1, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IConnectionPoint = { 0xB196B286, 0xBAB4, 0x101A,
	{ 0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07 } };

static HRESULT QueryInterface(Unknown *unknown, const GUID *iid, void **result)
{
	return ((QueryInterfaceFn)unknown->vtbl[0])(unknown, iid, result);
}

static uint32_t AddRef(Unknown *unknown)
{
	return ((RefCountFn)unknown->vtbl[1])(unknown);
}

static uint32_t Release(Unknown *unknown)
{
	return ((RefCountFn)unknown->vtbl[2])(unknown);
}

/* Registered class factories, as IClassFactory pointers, newest first. */
typedef struct Factory { GUID clsid; Unknown *factory; struct Factory *next; } Factory;
static Factory *factories;
static uint32_t lastFactoryCookie;

HRESULT CoRegisterClassObject(const GUID *clsid, Unknown *unknown, uint32_t context, uint32_t flags,
	uint32_t *cookie)
{
	Factory *entry = calloc(1, sizeof(Factory));
	HRESULT hr = QueryInterface(unknown, &IID_IClassFactory, (void **)&entry->factory);
	if (hr != S_OK)
	{
		free(entry);
		return hr;
	}
	entry->clsid = *clsid;
	*cookie = ++lastFactoryCookie;
	entry->next = factories;
	factories = entry;
	return S_OK;
}

HRESULT CoCreateInstance(const GUID *clsid, Unknown *outer, uint32_t context, const GUID *iid,
	void **result)
{
	for (Factory *entry = factories; entry; entry = entry->next)
		if (!memcmp(&entry->clsid, clsid, sizeof(GUID)))
			return ((CreateInstanceFn)entry->factory->vtbl[3])(entry->factory, outer, iid, result);
	*result = NULL;
	return REGDB_E_CLASSNOTREG;
}

/* A connection point: the interface id it serves and the advised sinks, a cookie each. */
typedef struct { Unknown *sink; uint32_t cookie; } Connection;
typedef struct
{
	void **vtbl;
	uint32_t references;
	GUID iid;
	Connection *connections;
	int count;
	uint32_t lastCookie;
} ConnectionPoint;

static HRESULT CP_QueryInterface(ConnectionPoint *self, const GUID *iid, void **result)
{
	if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) && memcmp(iid, &IID_IConnectionPoint, sizeof(GUID)))
	{
		*result = NULL;
		return E_NOINTERFACE;
	}
	*result = self;
	self->references++;
	return S_OK;
}

/* The component holds the first reference for its whole life, so the object is never freed. */
static uint32_t CP_AddRef(ConnectionPoint *self)
{
	return ++self->references;
}

static uint32_t CP_Release(ConnectionPoint *self)
{
	return --self->references;
}

static HRESULT CP_GetConnectionInterface(ConnectionPoint *self, GUID *iid)
{
	*iid = self->iid;
	return S_OK;
}

static HRESULT CP_NotImplemented(void)
{
	return E_NOTIMPL;
}

static HRESULT CP_Advise(ConnectionPoint *self, Unknown *sink, uint32_t *cookie)
{
	self->connections = realloc(self->connections, (self->count + 1) * sizeof(Connection));
	AddRef(sink);
	self->connections[self->count].sink = sink;
	self->connections[self->count++].cookie = *cookie = ++self->lastCookie;
	return S_OK;
}

static HRESULT CP_Unadvise(ConnectionPoint *self, uint32_t cookie)
{
	for (int i = 0; i < self->count; i++)
		if (self->connections[i].cookie == cookie)
		{
			Release(self->connections[i].sink);
			memmove(&self->connections[i], &self->connections[i + 1],
				(--self->count - i) * sizeof(Connection));
			return S_OK;
		}
	return CONNECT_E_NOCONNECTION;
}

static void *connectionPointVtbl[] = { CP_QueryInterface, CP_AddRef, CP_Release,
	CP_GetConnectionInterface, CP_NotImplemented, CP_Advise, CP_Unadvise, CP_NotImplemented };

/* Creates a connection point for iid; the caller holds its first reference. */
ConnectionPoint *CreateConnectionPoint(const GUID *iid)
{
	ConnectionPoint *self = calloc(1, sizeof(ConnectionPoint));
	self->vtbl = connectionPointVtbl;
	self->references = 1;
	self->iid = *iid;
	return self;
}

/* Calls every sink: slot 7 with its own allow flag, which ends *allow false when any sink refused,
 * or slot 8 when allow is NULL. */
static void Raise(ConnectionPoint *self, int32_t index, int16_t *allow)
{
	for (int i = 0; i < self->count; i++)
	{
		Unknown *events;
		int16_t sinkAllow = -1;
		if (QueryInterface(self->connections[i].sink, &self->iid, (void **)&events) != S_OK)
			continue;
		if (allow)
			((PageChangingFn)events->vtbl[7])(events, index, &sinkAllow);
		else
			((PageChangedFn)events->vtbl[8])(events, index);
		Release(events);
		if (!sinkAllow)
			*allow = 0;
	}
}

void RaisePageChanging(ConnectionPoint *self, int32_t index, int16_t *allow)
{
	Raise(self, index, allow);
}

void RaisePageChanged(ConnectionPoint *self, int32_t index)
{
	Raise(self, index, NULL);
}
