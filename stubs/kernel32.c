/*
 * Stand-in for the Windows host's kernel32.dll, for Mono off Windows: the one function that
 * Form1 calls, GetLocaleInfoW, for LOCALE_SLANGUAGE, the language's name for an LCID. ICU does
 * the work: LCID to locale, then the locale's display name in the process's locale, as UTF-16.
 * With cchData 0 it returns the length needed, the terminating null included; else it writes
 * the name and its null into lpLCData and returns that length; 0 when it cannot.
 */
#include <unicode/uloc.h>

#define LOCALE_SLANGUAGE 2

int GetLocaleInfoW(int Locale, int LCType, UChar *lpLCData, int cchData)
{
	char locale[ULOC_FULLNAME_CAPACITY];
	UErrorCode status = U_ZERO_ERROR;
	int len;

	if (LCType != LOCALE_SLANGUAGE)
	{
		return 0;
	}
	uloc_getLocaleForLCID(Locale, locale, sizeof locale, &status);
	len = uloc_getDisplayName(locale, NULL, lpLCData, cchData, &status);
	if (cchData == 0 && status == U_BUFFER_OVERFLOW_ERROR)
	{
		return len + 1;
	}
	if (U_FAILURE(status) || len >= cchData)
	{
		return 0;
	}
	return len + 1;
}
