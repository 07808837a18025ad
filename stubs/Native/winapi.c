/* Stands in for the Windows API under Mono: the few user32, wtsapi32, winhttp and crypt32 calls that the program makes
 * on its start and jobs' paths and that Mono lacks. Each answers as Windows does when there is nothing to do.
 * Built by stubs/Stubs.csproj into libwinapi.so and mapped in by the dllmap of eToken.exe.config and
 * QuameLor.Core.dll.config; the DllImport declarations stay as the code has them. */
#include <string.h>

typedef int BOOL;
typedef unsigned short WCHAR;
typedef void *HWND;

#define TRUE 1

/* user32: the process is marked DPI aware; there is no display scaling to switch off. */
BOOL SetProcessDPIAware(void)
{
	return TRUE;
}

/* wtsapi32: no session changes are ever sent, so registering and unregistering a window for them succeed. */
BOOL WTSRegisterSessionNotification(HWND hWnd, unsigned int dwFlags)
{
	return TRUE;
}

BOOL WTSUnRegisterSessionNotification(HWND hWnd)
{
	return TRUE;
}

/* winhttp: the current user has no proxy set: no automatic detection, no script, no proxy and no bypass list. */
typedef struct
{
	BOOL fAutoDetect;
	WCHAR *lpszAutoConfigUrl;
	WCHAR *lpszProxy;
	WCHAR *lpszProxyBypass;
} WINHTTP_CURRENT_USER_IE_PROXY_CONFIG;

BOOL WinHttpGetIEProxyConfigForCurrentUser(WINHTTP_CURRENT_USER_IE_PROXY_CONFIG *pProxyConfig)
{
	memset(pProxyConfig, 0, sizeof(*pProxyConfig));
	return TRUE;
}

/* crypt32: Mono's certificate stores keep no context properties (such as the key provider info), so a store
 * certificate has none to read. */
BOOL CertGetCertificateContextProperty(const void *pCertContext, unsigned int dwPropId, void *pvData, unsigned int *pcbData)
{
	return 0;
}
