/* Stands in for Windows, which these machines lack: built as libuser32.so, libdwmapi.so and
   libole32.so, it prints each window call with its arguments and answers the Network List
   Manager, connected only when the environment variable NLM_CONNECTED is 1. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int BOOL, HRESULT;
typedef unsigned int UINT, DWORD;
typedef short VARIANT_BOOL;
typedef void *HWND;
typedef struct { DWORD Data1; unsigned short Data2, Data3; unsigned char Data4[8]; } GUID;
typedef struct { int AccentState, AccentFlags, GradientColor, AnimationId; } ACCENT_POLICY;
typedef struct { DWORD Attrib; ACCENT_POLICY *pvData; UINT cbData; } WINDOWCOMPOSITIONATTRIBDATA;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IDispatch = { 0x00020400, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_INetworkListManager = { 0xDCB00000, 0x570F, 0x4A9B, { 0x8D, 0x69, 0x19, 0x9F, 0xDB, 0xA5, 0x72, 0x3B } };
static const GUID CLSID_NetworkListManager = { 0xDCB00C01, 0x570F, 0x4A9B, { 0x8D, 0x69, 0x19, 0x9F, 0xDB, 0xA5, 0x72, 0x3B } };

BOOL SetWindowPos(HWND hWnd, HWND hWndInsertAfter, int X, int Y, int cx, int cy, UINT uFlags) {
  printf("SetWindowPos hWnd=0x%lx hWndInsertAfter=0x%lx X=%d Y=%d cx=%d cy=%d uFlags=%u\n", (unsigned long)hWnd, (unsigned long)hWndInsertAfter, X, Y, cx, cy, uFlags);
  fflush(stdout);
  return 1;
}

BOOL SetWindowCompositionAttribute(HWND hwnd, WINDOWCOMPOSITIONATTRIBDATA *data) {
  ACCENT_POLICY *p = data->pvData;
  printf("SetWindowCompositionAttribute hwnd=0x%lx Attrib=%u cbData=%u AccentState=%d AccentFlags=%d GradientColor=0x%X AnimationId=%d\n",
         (unsigned long)hwnd, data->Attrib, data->cbData, p->AccentState, p->AccentFlags, p->GradientColor, p->AnimationId);
  fflush(stdout);
  return 1;
}

HRESULT DwmSetWindowAttribute(HWND hwnd, DWORD dwAttribute, const int *pvAttribute, DWORD cbAttribute) {
  printf("DwmSetWindowAttribute hwnd=0x%lx dwAttribute=%u pvAttribute=%d cbAttribute=%u\n", (unsigned long)hwnd, dwAttribute, *pvAttribute, cbAttribute);
  fflush(stdout);
  return S_OK;
}

typedef struct { void **lpVtbl; } NetworkListManager;

static HRESULT QueryInterface(NetworkListManager *This, const GUID *riid, void **ppv) {
  if (memcmp(riid, &IID_IUnknown, sizeof(GUID)) && memcmp(riid, &IID_IDispatch, sizeof(GUID)) &&
      memcmp(riid, &IID_INetworkListManager, sizeof(GUID))) {
    *ppv = NULL;
    return E_NOINTERFACE;
  }
  *ppv = This;
  return S_OK;
}

static UINT AddRefOrRelease(NetworkListManager *This) { return 1; }
static HRESULT NotImplemented(void) { return E_NOTIMPL; }

static HRESULT get_IsConnectedToInternet(NetworkListManager *This, VARIANT_BOOL *pbIsConnected) {
  const char *connected = getenv("NLM_CONNECTED");
  *pbIsConnected = connected && strcmp(connected, "1") == 0 ? -1 : 0;
  return S_OK;
}

/* IUnknown, IDispatch, then INetworkListManager up to IsConnectedToInternet */
static void *vtable[] = { QueryInterface, AddRefOrRelease, AddRefOrRelease, NotImplemented, NotImplemented, NotImplemented,
                          NotImplemented, NotImplemented, NotImplemented, NotImplemented, NotImplemented, get_IsConnectedToInternet };
static NetworkListManager manager = { vtable };

HRESULT CoCreateInstance(const GUID *rclsid, void *pUnkOuter, DWORD dwClsContext, const GUID *riid, void **ppv) {
  *ppv = NULL;
  if (memcmp(rclsid, &CLSID_NetworkListManager, sizeof(GUID))) return REGDB_E_CLASSNOTREG;
  return QueryInterface(&manager, riid, ppv);
}
