/* Stand-in for the phone's TAPI line device (coredll.dll line* calls, cellcore.dll ExTAPI
 * lineGetGeneralInfo): one line whose identity comes from the device settings DEVICE_SERIAL
 * (IMEI), DEVICE_SUBSCRIBER, DEVICE_MANUFACTURER, DEVICE_MODEL, DEVICE_REVISION (see
 * stubs/device/device.conf). Handles are DWORDs as on CE. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
typedef uint32_t DWORD;

EXPORT int32_t lineInitializeEx(DWORD *app, void *inst, void *cb, const void *name, DWORD *devs, DWORD *api, void *params)
{
	(void)inst; (void)cb; (void)name; (void)params;
	if (app) *app = 1;
	if (devs) *devs = 1;
	if (api && *api > 0x00020002) *api = 0x00020002;
	return 0;
}

EXPORT int32_t lineNegotiateAPIVersion(DWORD app, DWORD dev, DWORD lo, DWORD hi, DWORD *api, void *ext)
{
	(void)app; (void)lo; (void)ext;
	if (dev != 0) return (int32_t)0x80000035; /* LINEERR_BADDEVICEID */
	if (api) *api = hi < 0x00020002 ? hi : 0x00020002;
	return 0;
}

EXPORT int32_t lineOpen(DWORD app, DWORD dev, DWORD *line, DWORD api, DWORD ext, DWORD cb, DWORD priv, DWORD media, void *params)
{
	(void)app; (void)api; (void)ext; (void)cb; (void)priv; (void)media; (void)params;
	if (dev != 0) return (int32_t)0x80000035;
	if (line) *line = 1;
	return 0;
}

EXPORT int32_t lineClose(DWORD line) { (void)line; return 0; }
EXPORT int32_t lineShutdown(DWORD app) { (void)app; return 0; }

/* LINEGENERALINFO: sizes/offsets of manufacturer, model, revision, serial, subscriber (UTF-16). */
EXPORT int32_t lineGetGeneralInfo(DWORD line, uint8_t *info)
{
	const char *names[5] = { "DEVICE_MANUFACTURER", "DEVICE_MODEL", "DEVICE_REVISION", "DEVICE_SERIAL", "DEVICE_SUBSCRIBER" };
	DWORD total, need = 52, used = 52;
	(void)line;
	if (!info) return (int32_t)0x8000004D; /* LINEERR_STRUCTURETOOSMALL */
	memcpy(&total, info, 4);
	if (total < 52) return (int32_t)0x8000004D;
	memset(info + 4, 0, 48);
	for (int i = 0; i < 5; i++) {
		const char *v = getenv(names[i]);
		DWORD len = v && *v ? (DWORD)(strlen(v) + 1) * 2 : 0;
		if (!len) continue;
		DWORD off = need;
		need += len;
		if (need > total) continue;
		for (DWORD k = 0; k < len / 2; k++) { uint16_t c = (uint8_t)v[k]; memcpy(info + off + 2 * k, &c, 2); }
		memcpy(info + 12 + 8 * i, &len, 4);
		memcpy(info + 16 + 8 * i, &off, 4);
		used = need;
	}
	memcpy(info + 4, &need, 4);
	memcpy(info + 8, &used, 4);
	return 0;
}
