/* Stand-in for cellcore.dll, the phone's connection manager (ConnMgr*): the device's data
 * connection is always up here (CONNMGR_STATUS_CONNECTED 0x10); URLs map to the Internet
 * destination. lineGetGeneralInfo (ExTAPI, also in cellcore.dll) comes from stubs/coredll/tapi.c. */
#include <stdint.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
typedef uint32_t DWORD;

static int connections;

EXPORT int32_t ConnMgrEstablishConnection(void *info, intptr_t *conn)
{
	(void)info;
	if (conn) *conn = ++connections;
	return 0;
}

EXPORT int32_t ConnMgrEstablishConnectionSync(void *info, intptr_t *conn, DWORD timeout, DWORD *status)
{
	(void)timeout;
	if (status) *status = 0x10;
	return ConnMgrEstablishConnection(info, conn);
}

EXPORT int32_t ConnMgrConnectionStatus(intptr_t conn, DWORD *status)
{
	if (!conn) return (int32_t)0x80070057; /* E_INVALIDARG */
	if (status) *status = 0x10;
	return 0;
}

EXPORT int32_t ConnMgrReleaseConnection(intptr_t conn, int32_t cache) { (void)conn; (void)cache; return 0; }

/* IID_DestNetInternet {436EF144-B4FB-4863-A041-8F905A62C572}; index 0. */
EXPORT int32_t ConnMgrMapURL(const char *url, uint8_t *guid, DWORD *index)
{
	static const uint8_t internet[16] = { 0x44, 0xF1, 0x6E, 0x43, 0xFB, 0xB4, 0x63, 0x48, 0xA0, 0x41, 0x8F, 0x90, 0x5A, 0x62, 0xC5, 0x72 };
	(void)url;
	if (guid) memcpy(guid, internet, 16);
	if (index) *index = 0;
	return 0;
}
