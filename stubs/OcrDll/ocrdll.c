/*
 * Stand-in for OcrDll.dll, the OCR library that FenteVia's TesseractOCR loads through DllInvoke,
 * for running it and its tests under Mono on Linux. Built as a file named OcrDll.dll beside the
 * assemblies. It is not part of the program that ships for Windows.
 *
 *   char *GetAmount(const char *path)  reads the image file (PNG, as Bitmap.Save writes it) with
 *                            Tesseract (English data, one text line) and returns the recognised
 *                            text, or NULL when the file cannot be read or Tesseract cannot start.
 *                            The text is malloc'ed: Mono frees a returned string with free().
 */
#include <stdlib.h>
#include <string.h>
#include <leptonica/allheaders.h>
#include <tesseract/capi.h>

char *GetAmount(const char *path)
{
    TessBaseAPI *api;
    PIX *pix;
    char *text;
    char *ret = NULL;

    pix = pixRead(path);
    if (pix == NULL)
        return NULL;
    api = TessBaseAPICreate();
    if (TessBaseAPIInit3(api, NULL, "eng") == 0)
    {
        TessBaseAPISetPageSegMode(api, PSM_SINGLE_LINE);
        TessBaseAPISetImage2(api, pix);
        /* a screen capture carries no resolution: take the screen's 96 dpi */
        if (pixGetXRes(pix) == 0)
            TessBaseAPISetSourceResolution(api, 96);
        text = TessBaseAPIGetUTF8Text(api);
        if (text != NULL)
        {
            ret = strdup(text);
            TessDeleteText(text);
        }
    }
    TessBaseAPIEnd(api);
    TessBaseAPIDelete(api);
    pixDestroy(&pix);
    return ret;
}
