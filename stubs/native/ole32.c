/* Stand-in for ole32.dll: Mono creates a COM class (a [ComImport] class of a stand-in library such
   as DirectShowLib's FilterGraph) by calling CoCreateInstance. The stand-in library registers its
   class factory here at load; the objects it hands out are its own native COM objects (see
   stubs/DirectShowLib/ComServer.cs), so Mono wraps them as real COM objects. */
typedef struct { unsigned char bytes[16]; } GUID;
typedef int (*factory_fn)(const GUID *clsid, const GUID *iid, void **ppv);

static factory_fn factory;

void StandInRegisterFactory(factory_fn f) { factory = f; }

int CoCreateInstance(const GUID *clsid, void *outer, unsigned context, const GUID *iid, void **ppv)
{
    if (!factory) { *ppv = 0; return 0x80040154; /* REGDB_E_CLASSNOTREG */ }
    return factory(clsid, iid, ppv);
}
