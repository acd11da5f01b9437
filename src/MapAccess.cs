/*
 * Declares P/Invoke bindings to a native map library (the file named by GisLibrary), a
 * picture-export library (MapPicex), and a few GDI and GDI+ entry points, then adds managed
 * helpers on top of them. Most native calls take and return plain int handles for maps, sites,
 * objects, resource classifiers and select contexts. The caller owns each handle and pairs every
 * create or open call with its free, close or delete call. Native functions that return a char
 * pointer are declared private and read through public net* wrappers, which copy the ANSI text
 * into a managed string and turn a zero pointer into an empty string. Export starts at PaintToJpg
 * or PaintToBmp: smaller sheets render one file, and larger sheets are split into a 2 by 2 grid of
 * frames rendered one at a time. The jpg route then stitches the tiles together through
 * UniteImages, while the bmp route converts each tile separately through BmpToJpg.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Imaging;
using System.Text;

namespace IxroTor
{
    /// <summary>
    /// Every member is static and there are no mutable fields, so any state that carries over
    /// between calls lives in the native libraries behind the handles passed in.
    /// </summary>
    public class MapAccess
    {

        // Color of transparency
        public const uint IMGC_TRANSPARENT = 0xFFFFFFFF;

        public const byte OEM_CHARSET = 255;            // OEM CHARACTER ENCODING
        public const byte RUSSIAN_CHARSET = 204;        // CYRILLIC OR RUSSIAN CHARACTER ENCODING

        /// <summary>
        /// Every mapXxx import binds to this file name through its DllImport attribute, so renaming
        /// it moves all of them at once. The runtime looks the library up on the first call to each
        /// import, so a missing file surfaces as DllNotFoundException at that call, not at startup.
        /// </summary>
        private const string GisLibrary = "mapacces.dll";
        /// <summary>
        /// Only the LoadMapToPicture family of imports binds to this second library; all other map
        /// calls go through GisLibrary.
        /// </summary>
        private const string MapPicex = "mappicex.dll";

        /// <summary>
        /// Функты из библиотеки mapaccess.dll
        /// </summary>
        #region Functions mapaccess.dll

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapOpenData(string name, int mode);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetStructureControlFlag(int flag);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapAppendData(int hMap, string name, int mode);

        /// <summary>
        /// Private because it returns a pointer into native memory; netGetMapPath reads that text
        /// and trims it down to the directory part.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapGetMapPath(int hMap);

        /// <summary>
        /// Read through netGetMainName, which copies the ANSI text and turns a zero pointer into an
        /// empty string.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapGetMainName(int hMap);

        /// <summary>
        /// Both structures go by reference, so the library reads and can update the caller's copies
        /// in place; their managed field layout is exactly what the native side receives.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCheckAndUpdate(ref MAPREGISTEREX mapreg, ref LISTREGISTER listreg, int priority);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapRegisterFromMapType(int maptype, ref MAPREGISTEREX mapreg);

        //Create map

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCreateMapEx(string mapname, string rscname, ref MAPREGISTEREX mapreg, ref LISTREGISTER listreg);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCreatePlane(string mapname, string rscname, ref CREATEPLANE listreg);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCreateSiteEx(string mapname, string rscname, ref CREATESITEEX createsite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCreateAndAppendSite(int hMap, string mapname, string rscname, ref CREATESITE createsite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCreateAndAppendTempSite(int hMap, string rscname);

        /// <summary>
        /// Nothing in this class closes a map handle on its own; callers pair each mapOpenData with
        /// this call.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapCloseData(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapIsActive(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapAdjustData(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCreateObject(int hMap, int sheetnumber, KIND kind, int text);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapClearObject(int hObj, int sheetnumber, int kind, int text);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCreateCopyObject(int hMap, int hObj);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapReadCopyObject(int dest, int src);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCreateCopyObjectAsNew(int hMap, int hObj);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCopyObjectAsNew(int dest, int src);

        /// <summary>
        /// The net* helpers never free the object handles they are given, so handles from
        /// mapCreateObject or the copy functions are released only here.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapFreeObject(int hObj);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetPictureHeight(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetPictureWidth(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapGetPixelWidth(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapGetPixelHeight(int hMap);

        // View map

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapPaint95(int map, IntPtr handle, int erase, ref RECT rect);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapPaint95AndSelect(int hMap, IntPtr handle, int erase, ref RECT rect, int hSelect, int color);

        // Scale Metod
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetScaleMethod(int method);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetScaleMethod();

        // ViewType
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetViewType(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetViewType(int hMap, int type);

        // EMF
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapPaintToEmf(int hMap, string EmfName, ref METAFILEBUILDPARM parm);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapPaintToEmfEx(int hMap, string EmfName, ref METAFILEBUILDPARMEX parm);

        // Image
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapPaintToImage(int hMap,
            [In, Out]RGBQUAD[] palette, [In, Out]byte[] pixels,
            int width, int height, ref RECT rect);

        // DIB
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern IntPtr mapPaintToDib(int hMap, ref BITMAPINFOHEADER dibinfo,
            [In, Out]byte[] pixels,
            ref RECT rect);

        /// <summary>
        /// Private ANSI import; the public bool LoadMapToPicture overload calls it with a bit count
        /// of 24 and zero for both handle arguments, and treats a nonzero return as success.
        /// </summary>
        [DllImport(MapPicex, CharSet = CharSet.Ansi)]
        private static extern int LoadMapToPicture(int hMap, int handle, 
            ref AppComHelper.DFrame dframe, int bitcount, int scale, int resolution,
            string filename, int handleMainWin);

        /// <summary>
        /// Same argument list as the ANSI import, but filename is marshaled as UTF-16, so paths
        /// with characters outside the current ANSI code page reach the library intact.
        /// </summary>
        [DllImport(MapPicex, CharSet = CharSet.Unicode)]
        public static extern int LoadMapToPictureUn(int hMap, int handle,
            ref AppComHelper.DFrame dframe, int bitcount, int scale, int resolution,
            string filename, int handleMainWin);

        /// <summary>
        /// Used by PaintToJpg and PartsJpg, which always pass names ending in .jpg. Unlike
        /// LoadMapToPicture, it also takes the Intergraph TIFF flag, the compression flag and the
        /// adjust-mode flag.
        /// </summary>
        [DllImport(MapPicex, CharSet = CharSet.Ansi)]
        public static extern int LoadMapToPictureFile(int hMap, int handle,
            ref AppComHelper.DFrame dframe, int bitcount, int scale, int resolution,
            string filename, int flagIntergraphTIFF, int flagCompress, int handleMainWin,
            int flagAdjustMode);

        [DllImport("GdiPlus.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int GdipCreateBitmapFromGdiDib(IntPtr pBIH, IntPtr pPix,
            out IntPtr pBitmap);

        [DllImport("gdi32.dll")]
        private static extern IntPtr CreateDIBSection(IntPtr hdc,
            [In]ref BITMAPINFO pbmi, uint pila, out IntPtr ppvBits,
            IntPtr hSection, uint dwOffset);

        /// <summary>
        /// GDI+ flat-API call that writes an image handle to a file with the encoder whose class id
        /// is given; the Guid goes by reference because the API takes a pointer to it.
        /// </summary>
        [DllImport("gdiplus.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern int GdipSaveImageToFile(IntPtr image, string filename,
          [In] ref Guid clsid, IntPtr encparams);

        /// <summary>
        /// Releases a GDI+ image handle, such as a bitmap made by GdipCreateBitmapFromGdiDib.
        /// </summary>
        [DllImport("gdiplus.dll", ExactSpelling = true)]
        internal static extern int GdipDisposeImage(IntPtr image);

        // View map Marker
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapView(int hMap, IntPtr handle, int erase,
            ref AppComHelper.DOUBLEPOINT point, PPLACE place);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapViewMarker(int hMap, IntPtr hwnd,
            ref AppComHelper.DOUBLEPOINT point,
            int linethick, double x, double y, PPLACE place);

        /// <summary>
        /// The C# compiler fills in the default PPLACE.MAP at each call site that omits the
        /// argument, so the native function always receives an explicit value.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapViewSelect(int hMap, IntPtr hwnd,
            ref AppComHelper.DOUBLEPOINT point,
            int select, int color, PPLACE place = PPLACE.MAP);

        [DllImport("gdi32", CharSet = CharSet.Ansi)]
        public static extern int SetViewportOrgEx(int hDC, int left, int top, int zero);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetShowScale(int hMap);

        /// <summary>
        /// w and h are ref parameters, so callers must pass variables, and any values the library
        /// writes into them are visible after the call.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetViewScale(int hMap, ref int w, ref int h, float scale);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapChangeViewScale(int hMap, ref int x, ref int y, float change);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapScaleToRoundScale(double scale);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetSelectLineThick(int hMap, int thick);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern uint mapSetBackColor(int hMap, uint color);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetBright(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetBright(int hMap, int bright);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetContrast(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetContrast(int hMap, int contrast);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetSiteBright(int hMap, int hSite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetSiteBright(int hMap, int hSite, int bright);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetSiteContrast(int hMap, int hSite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetSiteContrast(int hMap, int hSite, int contrast);

        //окно картинки

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCreateImage(int handle);

        /// <summary>
        /// Closes the image handle from mapCreateImage; mapGetImageDC, mapViewImage and the
        /// mapDrawImage calls all take that same handle.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapCloseImage(int handle);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetImageDC(int himage);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapViewImage(int himage, int hdc, ref RECT rect);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapViewImageEx(int himage, int hwnd, ref RECT rect);

        /// <summary>
        /// A second overload of the same native entry: taking the rectangle as an int lets a caller
        /// pass 0 where the first overload needs a RECT reference.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapViewImageEx(int himage, int hwnd, int rect);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapChangeImageSize(int himage);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapScrollImage(int himage, int dx, int dy);

        //Нарисовать кусок карты на Image
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapDrawImageMap(int himage, int hMap, ref RECT rect, ref Point position);

        /// <summary>
        /// Int overload of mapDrawImageMap, so a caller can pass 0 instead of a Point reference for
        /// the position.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapDrawImageMap(int himage, int hMap, ref RECT rect, int position);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapClearImageObjects(int himage, ref RECT rect);

        /// <summary>
        /// Int overload that lets 0 stand in place of the RECT reference.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapClearImageObjects(int himage, int rect);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapDrawImageMapObject(int himage, int hMap,
            ref PAINTPARM parm, int hobj);

        /// <summary>
        /// Int overload that lets 0 stand in place of the PAINTPARM reference.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapDrawImageMapObject(int himage, int hMap,
            int parm, int hobj);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern Bitmap mapCreateBitmap(HDC hdc,
            int width, int height, IntPtr memory);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern Bitmap mapCreateBitmapEx(int width, int height);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapCloseBitmap(Bitmap bitmap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapPaintToBitmap(int map, ref Bitmap bitmap, int erase, ref RECT rect);

        // Старые функции и константы---------------------------------------------------------------

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetMapScale(int hMap);

        /// <summary>
        /// Read through netGetMapName, which copies the ANSI text and turns a zero pointer into an
        /// empty string.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapGetMapName(int hMap);

        /// <summary>
        /// Read through netGetListName, with the list number passed through unchanged.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapGetListName(int hMap, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetListCount(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetObjectCount(int hMap, int list);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapWhatListLayoutIs(int hMap, string listname);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetTotalBorder(int hMap, ref AppComHelper.DFrame frame, PPLACE place);

        /// <summary>
        /// Returns nothing, so any result can only come back through the two ref doubles; callers
        /// pass variables holding the input coordinates.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapGeoToPlane(int hMap, ref double Bx, ref double By);

        /// <summary>
        /// Void with two ref doubles, like mapGeoToPlane: the coordinates go in and come back
        /// through the same variables.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapPictureToPlane(int hMap, ref double x, ref double y);

        /// <summary>
        /// Same ref-in, ref-out shape as mapPictureToPlane, for the opposite direction named by the
        /// function.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapPlaneToPicture(int hMap, ref double x, ref double y);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapPlaneToGeo(int hMap, ref double Bx, ref double Ly);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapIsGeoSupported(int hMap);

        /// <summary>
        /// Read through netListName.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapListName(int hObj);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscIdentByObject(int hobj);

        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapDescribeObject(int hobj, int code);

        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapRegisterObject(int hobj, int excode, OBJLOCAL local);

        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapGetObjectRecordLength(int hobj);

        /// <summary>
        /// The byte array is marshaled as a pointer to its pinned elements, and the native side
        /// learns the buffer length only from size, so size must not exceed buffer.Length;
        /// mapGetObjectRecordLength gives the length to allocate.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapGetObjectRecord(int hobj, byte[] buffer, int size);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapPutObjectRecord(int hMap, int hSite,
            byte[] buffer, int size, int mode);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapRegisterObjectByKey(int hObj, string key);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetListNumber(int hobj);

        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapSegmentNumber(int hobj);

        /// <summary>
        /// Read through netSegmentName.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapSegmentName(int hobj);

        /// <summary>
        /// Public, but netGetLayerName wraps it with the same zero-pointer-to-empty-string handling
        /// as the private imports.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern IntPtr mapGetLayerName(int hmap, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetLayerCount(int hmap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetObjectNumber(int hobj);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapObjectKey(int hobj);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapObjectExcode(int hobj);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern OBJLOCAL mapObjectLocal(int info);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern KIND mapGetObjectKind(int info);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapObjectCode(int info);

        /// <summary>
        /// Read through netObjectName.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapObjectName(int hobj);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapObjectTopScale(int hobj);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSemanticAmount(int hobj);

        /// <summary>
        /// Read through netSemanticName.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapSemanticName(int hobj, int number);

        /// <summary>
        /// A StringBuilder is marshaled as a native buffer of its capacity, so place needs capacity
        /// of at least maxsize characters, because the library learns the buffer size only from
        /// maxsize.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSemanticCodeValue(int info, int code, StringBuilder place, int maxsize, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSemanticCode(int info, int number);

        /// <summary>
        /// Read through netSemanticValueFullName, which supplies a 256-character StringBuilder and
        /// passes its capacity as bufsize.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern int mapSemanticValueFullName(int info, int number,
            StringBuilder sb, int bufsize);

        /// <summary>
        /// Read through netSemanticValue, which mapSemanticUpdate also uses to compare the current
        /// value before writing.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern int mapSemanticValue(int info, int number,
            StringBuilder sb, int bufsize);

        /// <summary>
        /// Read through netSemanticValueName with the same 256-character buffer pattern.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern int mapSemanticValueName(int info, int number,
            StringBuilder sb, int bufsize);

        /// <summary>
        /// mapSemanticUpdate treats a result of 0 as "no semantic with this code", and
        /// mapSemanticCleare loops until this returns 0 or less.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSemanticNumber(int hobj, int code);

        /// <summary>
        /// netSemanticLongValue truncates this double to int.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapSemanticDoubleValue(int hobj, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapAppendSemantic(int info, int code, string place, int maxsize = 0);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetSemanticValue(int info, int number, string place, int maxsize);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapDeleteSemantic(int info, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapPointCount(int hobj, int subject);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapPolyCount(int hobj);

        /// <summary>
        /// Names StdCall explicitly, which is also the DllImport default on Windows, so it binds
        /// the same way as the imports around it.
        /// </summary>
        [DllImport(GisLibrary, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int mapObjectFrame(int hobj, ref AppComHelper.DFrame frame);

        /// <summary>
        /// mapPointPlane calls this and mapYPlane for the same point and subject to build one
        /// DOUBLEPOINT.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapXPlane(int hobj, int number, int subject);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapYPlane(int hobj, int number, int subject);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapGetPlanePoint(int info, IntPtr point, int number, int subject);

        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapAppendPointPlane(int hobj, double x, double y, int subject);

        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapCreateSubject(int hobj);

        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapDeleteSubject(int hobj, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapDeletePointPlane(int hobj, int number, int subject);

        /// <summary>
        /// The DOUBLEPOINT overload further down forwards here with point.X and point.Y.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapUpdatePointPlane(int hobj, double x, double y, int number, int subject);

        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapSetHPlane(int hobj, double h, int number, int subject);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCommit(int info);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCommitObject(int info);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCommitObjectAsNew(int info);

        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapCommitWithPlace(int info);

        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapRevertObject(int info);

        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapDeleteObject(int info);

        /// <summary>
        /// The native status is dropped by the mapSideLength wrapper, which returns only the value
        /// written into length.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapSideLengthEx(int hobj, int number, int subject, ref double length);

        /// <summary>
        /// Wrapped by mapSideAzimuth, which returns the value left in azimuth and ignores the
        /// status.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapSideAzimuthEx(int info, int number, int subject, ref double azimuth);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapSquare(int hobj);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapPerimeter(int hobj);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapLength(int hobj);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapDistancePointSubject(int hMap, int info, int subject,
            ref AppComHelper.DOUBLEPOINT point);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapDistanceObject(int info1, int info2);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapSideDirection(int hobj, int number, int subject);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapMessageEnable(int enable);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern IntPtr mapSetMapAccessLanguage(int language);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapScaleToString(double scale, StringBuilder text, int size);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapLongToString(int number, StringBuilder text, int size);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapOpenSiteForMap(int hMap, string sitename, int mode);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCloseSiteForMapByName(int hMap, string name);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCloseSiteForMap(int hMap, int hSite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapClearSite(int hMap, int hSite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapDeleteSite(int hMap, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapDeleteSiteByName(string filename);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetSiteIdent(int hMap, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetSiteCount(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetSiteNumber(int hMap, int hSite);

        /// <summary>
        /// Read through netGetSiteFileName, and through netGetSiteFileNameByObject after the site
        /// is looked up.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapGetSiteFileName(int hMap, int hSite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern float mapGetViewScale(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetSiteEditFlag(int hMap, int hSite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetSiteEditFlag(int hMap, int hSite, int flag);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetSiteInquiryFlag(int hMap, int hSite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetSiteInquiryFlag(int hMap, int hSite, int flag);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetSiteViewOrder(int hMap, int number, int order);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetSiteViewOrder(int hMap, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapChangeOrderSiteShow(int hMap, int oldNumber, int newNumber);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetSiteViewFlag(int hMap, int hSite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetSiteViewFlag(int hMap, int hSite, int flag);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCreateSiteObject(int hMap, int hSite, KIND kind, int istxt);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetObjectSiteIdent(int hMap, int hObj);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapObjectDirect(int hObj);

        /// <summary>
        /// Private because the caller must supply writable native memory; netGetText allocates and
        /// frees that buffer around the call.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern int mapGetText(int hObj, IntPtr text, int length, int subject);

        /// <summary>
        /// Returns a pointer that netPutText copies into a managed string.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapPutText(int hObj, string text, int subject);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapPutTextHorizontalAlign(int hObj, FA align, int subject);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapPutTextVerticalAlign(int hObj, FA align, int subject);

        /// <summary>
        /// font is raw native memory here; netGetRscObjectFont allocates a LOGFONT-sized block for
        /// it and copies the result back into a managed LOGFONT.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscObjectFont(int hRsc, int incode, IntPtr font, VT viewtype);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscTextFont(int hRsc, IntPtr text, IntPtr font);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern IMG mapGetRscObjectFunction(int hRsc, int incode);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern IntPtr mapGetRscObjectParameters(int hRsc, int incode);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetRscObjectImage(int hRsc, int incode, int length,
            int number, IntPtr param);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapRscObjectCode(int hMap, int excode, OBJLOCAL local);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetTextHeightMkm(int info);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetObjectScale(int info, int scale);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetObjectScale(int info);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetObjectPress(int info, int press);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetObjectPress(int info);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapRegisterDrawObject(int info, int layer, OBJLOCAL local);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapIsDrawObject(int info);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapDrawCount(int info);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern IMG mapDrawImage(int info, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern IntPtr mapDrawParameters(int info, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapAppendDraw(int info, IMG image, IntPtr parm);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapClearDraw(int info);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapDeleteDraw(int info, int number);

        /// <summary>
        /// The default values for distance, filter, inside, visible and action are compiled into
        /// each call site that leaves them out.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSelectSeekArea(int hselect, int info,
            double distance = 0, int filter = 0, int inside = 1, int visible = 0, int action = 0);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSelectSeekAreaFrame(int hselect, AppComHelper.DFrame dframe,
            double distance = 0, int filter = 0, int inside = 1, int visible = 0, int action = 0);

        /// <summary>
        /// Read through netGetSiteName.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapGetSiteName(int hMap, int hSite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapGetSiteX1(int hMap, int hSite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapGetSiteY1(int hMap, int hSite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapGetSiteX2(int hMap, int hSite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern double mapGetSiteY2(int hMap, int hSite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetSiteUsedSelect(int hMap, int hSite, int select);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetSiteViewSelect(int hMap, int hSite, int hselect);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapSetSiteViewSelect(int hMap, int hSite, int select);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapWhatObject(int hMap, int info, ref AppComHelper.DFrame frame,
            SEEKTYPE flag, PPLACE place);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapReadObjectByNumber(int hMap, int hSite, int hobj, int list, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSeekSelectObject(int hMap, int hobj, int hselect, SEEKTYPE flag);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSeekSelectObjectCount(int hMap, int hselect);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCheckLocal(int select, OBJLOCAL local);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapSelectLocal(int select, OBJLOCAL local, int check);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapSelectLayer(int select, int layer, int check);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCheckLayer(int select, int layer);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetTotalSeekMapRule(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapSetTotalSeekMapRule(int hMap, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapSetTotalSelectFlag(int hMap, SEEKTYPE flag);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetTotalSelectFlag(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetTotalSeekViewRule(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapSetTotalSeekViewRule(int hMap, int view);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapTotalSeekObjectCount(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapTotalSeekObject(int hMap, int hobj, SEEKTYPE flag);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapSelectSemanticClear(int hselect);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSelectSemanticAppend(int hselect,
            SemHow code, int semcode, string value);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapSelectSemanticLink(int hSelect, SemHow code);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSelectAreaEx(int hMap, int hobj_area, double distance,
            int filter, int inside, int visible, int action, int nmap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCreateMapSelectContext(int hMap);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCreateSiteSelectContext(int hMap, int hSite);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapClearSelectContext(int hselect);

        /// <summary>
        /// Releases a context from mapCreateMapSelectContext or mapCreateSiteSelectContext;
        /// mapClearSelectContext empties a context but keeps the handle.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapDeleteSelectContext(int hselect);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetTotalSeekAccess(int hMap, int access);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetTotalSeekSample(int hMap, string listname, int key);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSelectSample(int hselect, string listname, int key);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapUnselectSample(int hselect, string listname, int key);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapIsSample(int hselect);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapClearSample(int hselect);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetSiteSeekSelect(int hMap, int hSite, int hselect);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetSiteSeekSelect(int hMap, int hSite, int hselect);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSeekObject(int hMap, int info, string listname, int key);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSeekSiteObject(int hMap, int hSite, int info, int key);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSeekSiteSelectObject(int hMap, int hSite,
            int hobj, int hselect, SEEKTYPE flag);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSeekSiteSelectCount(int hMap, int hSite, int select);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern void mapSelectObject(int select, int rscobj, int check);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCheckObject(int select, int rscobject);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapWhatObjectBySelect(int hMap, int hObj, ref AppComHelper.DFrame frame,
            int hSelect, SEEKTYPE flag, PPLACE place);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapLogAccess(int hMap, int hSite, int mode);

        /// <summary>
        /// Read through netGetRscName.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapGetRscName(int hRsc);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscIdent(int hMap, int hSite);

        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapGetRscObjectCountInLayer(int hRsc, int layer);

        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapGetRscObjectCodeInLayer(int hRsc, int layer, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapGetRscObjectLocalInLayer(int hRsc, int layer, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscLocalCount(int hRsc);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscSemanticCount(int hrsc);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscSemanticCodeByNumber(int hrsc, int number);

        /// <summary>
        /// Read through netGetRscSemanticNameByNumber.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapGetRscSemanticNameByNumber(int hrsc, int number);

        /// <summary>
        /// Read through netGetRscLocalName, with local and language passed through unchanged.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapGetRscLocalName(int hRsc, OBJLOCAL local, int language);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscSemanticTypeByCode(int hRsc, int code);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscSemanticClassificatorCount(int hRsc, int code);

        /// <summary>
        /// Read through netGetRscSemanticClassificatorName.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapGetRscSemanticClassificatorName(int hRsc, int code,
            int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscSemanticClassificatorCode(int hRsc, int code, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern IntPtr mapGetRscObjectKey(int hRsc, int incode);

        /// <summary>
        /// CharSet.Auto marshals the StringBuilder as UTF-16 on Windows; netGetRscObjectKey calls
        /// this with a 256-character buffer instead of the ANSI pointer import above.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapGetRscObjectKeyUn(int hrsc, int incode,
            StringBuilder sb, int size);

        /// <summary>
        /// Called by netGetRscObjectName with a 256-character buffer, using the same UTF-16
        /// marshaling as mapGetRscObjectKeyUn.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Auto)]
        public static extern int mapGetRscObjectNameUn(int hRsc, int incode, StringBuilder name,
            int size);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscSemanticObjectCount(int hRsc, int incode, int semstatus);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscSemanticObjectCode(int hRsc, int incode, int number,
            int semstatus);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscSemanticObjectUsed(int hRsc, int incode, int semcode);

        /// <summary>
        /// Read through netGetRscSemanticKey.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapGetRscSemanticKey(int hRsc, int semcode);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscSegmentByKey(int hRsc, string key);

        /// <summary>
        /// Private; netGetRscObject calls it and hands back the Name of the filled structure.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern int mapGetRscObject(int hrsc, int incode, ref RSCOBJECT obj);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscObjectKeyIncode(int hRsc, string key);

        /// <summary>
        /// Read through netGetRscSegmentName.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapGetRscSegmentName(int hRsc, int number);
        
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscObjectCount(int hRsc);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscSemanticExByCode(int hRsc, ref RscSemantic rscsem, int semcode);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRscSegmentCount(int hRsc);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRstView(int hMap, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetRstView(int hMap, int number, int view);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetRstCount(int hMap);

        /// <summary>
        /// Read through netGetRstName.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapGetRstName(int hMap, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCloseRstForMap(int hMap, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapOpenMtrForMap(int hMap, string mtrname, int mode);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapOpenRstForMap(int hMap, string rstname, int mode);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetMtrCount(int hMap);

        /// <summary>
        /// Read through netGetMtrName.
        /// </summary>
        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        private static extern IntPtr mapGetMtrName(int hMap, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapCloseMtrForMap(int hMap, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapGetMtrView(int hMap, int number);

        [DllImport(GisLibrary, CharSet = CharSet.Ansi)]
        public static extern int mapSetMtrView(int hMap, int number, int view);

        #endregion

        /// <summary>
        /// Функты из библиотеки mapaccess.dll с доп преобразованиями
        /// </summary>
        #region Дополйнительные функции из библиотеки mapaccess.dll

        public static string netGetMapPath(int hMap)
        {
            // A zero pointer gives an empty string, the same as in the other pointer wrappers.
            IntPtr ptr = mapGetMapPath(hMap);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                string name = Marshal.PtrToStringAnsi(ptr);
                // When the path holds a dot, it is cut just after the last directory separator, so
                // D:\data\city.map becomes D:\data\. A path with a dot but no separator becomes
                // empty, because LastIndexOf gives -1 and the substring has length 0. A path with
                // no dot at all is returned whole.
                if (name.Contains("."))
                    name = name.Substring(0, name.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                return name;
            }
        }

        /// <summary>
        /// Copies the text the library returns into managed memory straight away; nothing here
        /// frees the native buffer, so the library keeps ownership of it.
        /// </summary>
        public static string netGetMainName(int hMap)
        {
            IntPtr ptr = mapGetMainName(hMap);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        /// <summary>
        /// Chooses between one picture and four tiles by paper size. A4 and A3 render the whole
        /// frame to fileName.jpg. A2, A1 and A0 split the frame into a 2 by 2 grid through PartsJpg
        /// and merge the tiles back into a single file. fileName is given without an extension. The
        /// method returns null for any other paper size and whenever a render fails.
        /// </summary>
        public static string[] PaintToJpg(MainDll.CustomPaperSize ps,
            int hMap, string fileName, AppComHelper.DFrame fr, int scale)
        {
            switch (ps)
            {
                case MainDll.CustomPaperSize.A4:
                case MainDll.CustomPaperSize.A3:
                    {
                        try
                        {
                            // Arguments in order: 24 bits per pixel, the given scale, resolution
                            // 300, flagIntergraphTIFF 0, flagCompress 90, no main window,
                            // flagAdjustMode 0. A nonzero result counts as success, and the name
                            // returned is the jpg written.
                            if (LoadMapToPictureFile(hMap, 0, ref fr, 24,
                                scale, 300, fileName + ".jpg", 0, 90, 0, 0) != 0)
                                return new string[] { fileName + ".jpg" };
                        }
                        catch
                        {
                            // The exception is logged and falls through to the null return at the
                            // end, the same result as a zero native return.
                            AppComHelper.MSF.logWriter("Ошибка сохранения изображения", true);
                        }
                    }
                    break;

                case MainDll.CustomPaperSize.A2:
                case MainDll.CustomPaperSize.A1:
                case MainDll.CustomPaperSize.A0:
                    {
                        // With n equal to 2, four tiles are rendered and merged, and the merged
                        // jpg name becomes the only element of the returned array.
                        var parts = PartsJpg(2, hMap, fileName, fr, scale);
                        if (parts != null)
                            return parts.ToArray();
                    }
                    break;
            }//switch

            // Reached for paper sizes outside A0 to A4 and after any failure above.
            return null;
        }

        /// <summary>
        /// Splits frame into n by n equal sub-frames, renders each one through LoadMapToPictureFile
        /// to fileName1.jpg, fileName2.jpg and so on, then merges them with UniteImages. For X1=0,
        /// Y1=0, X2=100, Y2=80 and n=2, width is 50 and height is 40. The tiles come out as 1:
        /// (50,0)-(100,40), 2: (50,40)-(100,80), 3: (0,0)-(50,40) and 4: (0,40)-(50,80).
        /// </summary>
        private static List<string> PartsJpg(int n, int hMap, string fileName,
            AppComHelper.DFrame frame, int scale)
        {
            double x1 = frame.X1;
            double y1 = frame.Y1;

            double x2 = frame.X2;
            double y2 = frame.Y2;

            // Each tile spans 1/n of each axis; the outer index i walks X down from X2, and the
            // inner index j walks Y up from Y1.
            double width = (x2 - x1) / n;
            double height = (y2 - y1) / n;

            int count = 0;
            var parts = new List<string>();
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    // count is incremented before the file name is built, so file numbers start at
                    // 1 and follow the order UniteImages draws the tiles in.
                    count++;
                    AppComHelper.DFrame frg = new AppComHelper.DFrame(
                        x2 - width * (i + 1),
                        y1 + height * j,
                        x2 - width * i,
                        y1 + height * (j + 1)
                        );

                    try
                    {
                        // A zero result or an exception, which is logged, abandons the whole set
                        // and returns null, and tiles already written stay on disk.
                        if (LoadMapToPictureFile(hMap, 0, ref frg, 24,
                            scale, 300, fileName + count + ".jpg", 0, 90, 0, 0) != 0)
                            parts.Add(fileName + count + ".jpg");
                        else
                            return null;
                    }
                    catch
                    {
                        AppComHelper.MSF.logWriter("Ошибка сохранения изображения", true);
                        return null;
                    }
                }

            // Reached only when every tile succeeded. UniteImages deletes the tile files and
            // returns fileName.jpg, or an empty string on failure, and that value is the only
            // element of the returned list.
            return new List<string>(new string[] { UniteImages(n, fileName, parts) });

        }

        /// <summary>
        /// Renders the frame at resolution 300 to a .bmp through the bool LoadMapToPicture wrapper,
        /// then converts it to .jpg. First it compares the frame with the sheet frame from
        /// GetFrameFromSheet and, if the frame is larger, asks the user whether to go on; answering
        /// No returns null. orient is later cast to RotateFlipType, so 1, 2 and 3 rotate the
        /// picture by a quarter, half and three-quarter turn.
        /// </summary>
        public static string[] PaintToBmp(MainDll.CustomPaperSize ps, MainDll.CustomPaperOrientation po,
            int hMap, string fileName, AppComHelper.DFrame fr, int scale, int orient = 0)
        {
            //проверка на превышения размера карты по формату листа
            var frSheet = fr.GetFrameFromSheet(AppComHelper.MSF.GetPaperSize(ps, po), scale); //проверить размер формируемого млиста
            // For 1 and 3 the picture is turned a quarter, so the frame's width is checked against
            // the sheet height and its height against the sheet width. Values outside 0 to 3 get
            // no size check at all.
            switch (orient)
            {
                case 0: case 2:
                    if (fr.Width > frSheet.Width || fr.Height > frSheet.Height)
                        if(AppComHelper.MSF.ShowMessage("Размер формируемой картинки больше размера листа.\n Продолжить формирование?","Внимание!!!",MessageBoxButtons.YesNo) == DialogResult.No)
                            return null;
                break;
                case 1: case 3:
                    if (fr.Width > frSheet.Height || fr.Height > frSheet.Width)
                        if (AppComHelper.MSF.ShowMessage("Размер формируемой картинки больше размера листа.\n Продолжить формирование?", "Внимание!!!", MessageBoxButtons.YesNo) == DialogResult.No)
                            return null;
                    break;
            }
            
            switch (ps)
            {
                case MainDll.CustomPaperSize.A4:
                case MainDll.CustomPaperSize.A3:
                    {
                        try
                        {
                            // On success the bmp is replaced by fileName.jpg, rotated by orient. A
                            // false return, an empty name from BmpToJpg or a logged exception all
                            // end in null.
                            if (LoadMapToPicture(hMap, 0, ref fr, scale, 300, fileName + ".bmp"))
                            {
                                var name = BmpToJpg(fileName, orient);
                                if (!string.IsNullOrEmpty(name))
                                    return new string[] { name };
                            }       
                        }
                        catch
                        {
                            AppComHelper.MSF.logWriter("Ошибка сохранения изображения", true);
                        }
                    }
                    break;
                case MainDll.CustomPaperSize.A2:
                case MainDll.CustomPaperSize.A1:
                case MainDll.CustomPaperSize.A0:
                    {
                        // Tiles are converted with orient 0, so no rotation applies on this path.
                        // They are returned as separate jpg files and are not merged.
                        var parts = PartsBmp(2, hMap, fileName, fr, scale);
                        if (parts != null)
                            return parts.ToArray();
                    }
                    break;
            }//switch
            
            return null;
        }

        /// <summary>
        /// Builds the same n by n grid and the same 1-based file numbering as PartsJpg, but renders
        /// through LoadMapToPicture and converts each tile with BmpToJpg, keeping every tile as its
        /// own jpg.
        /// </summary>
        private static List<string> PartsBmp(int n, int hMap, string fileName,
            AppComHelper.DFrame frame, int scale)
        {
            double x1 = frame.X1;
            double y1 = frame.Y1;

            double x2 = frame.X2;
            double y2 = frame.Y2;

            double width = (x2 - x1) / n;
            double height = (y2 - y1) / n;

            int count = 0;
            var parts = new List<string>();
            for (int i = 0; i < n; i++)
                for (int j = 0; j < n; j++)
                {
                    count++;
                    AppComHelper.DFrame frg = new AppComHelper.DFrame(
                        x2 - width * (i + 1),
                        y1 + height * j,
                        x2 - width * i,
                        y1 + height * (j + 1)
                        );

                    try
                    {
                        // A false render adds nothing and the loop goes on, and an exception is
                        // logged and skipped too, so the list can hold fewer than n*n names. Only
                        // an empty name from BmpToJpg abandons the whole set with null.
                        if (LoadMapToPicture(hMap, 0, ref frg, scale, 300, fileName + count  + ".bmp"))
                        {
                            var name = BmpToJpg(fileName + count, 0);
                            if (!string.IsNullOrEmpty(name))
                                parts.Add(name);
                            else
                                return null;
                        }       
                    }
                    catch(Exception ex)
                    {
                        AppComHelper.MSF.WriteError("Ошибка сохранения изображения", ex, true);
                    }
                }

            // One jpg name per tile that rendered, in tile order. count still advances past failed
            // tiles, so the file numbers can have gaps.
            return parts;

        }

        /// <summary>
        /// Loads the tile files in list order, draws them onto one canvas n tiles wide and n tiles
        /// high, and saves it as filename.jpg. The tile at list index k goes to row k / n and
        /// column k % n, so with n=2 the first two tiles form the top row. The tile files are
        /// deleted whether or not the merge succeeds. On any exception the method logs it and
        /// returns an empty string.
        /// </summary>
        private static string UniteImages(int n, string filename, List<string> part)
        {
            try
            {
                int width = 0, height = 0;
                int newWidth, newHeight;
                float widthR , heightR;

                var img = new List<Image>();
                try
                {
                    foreach (var p in part)
                    {
                        Image image = Image.FromFile(p);
                        img.Add(image);
                    }

                    // Every tile is assumed to match the first one's size. The step between tiles
                    // is one pixel less than that size, so neighbouring tiles overlap by one pixel
                    // line, and each tile's last row or column is overdrawn by the next tile or
                    // cut off at the canvas edge. For 1000 by 800 tiles and n=2, the canvas is
                    // 1998 by 1598, and tiles start at x 0 or 999 and y 0 or 799.
                    width = img[0].Width - 1;
                    height = img[0].Height - 1;
                    newWidth = width * n;
                    newHeight = height * n;
                    widthR = img[0].HorizontalResolution;
                    heightR = img[0].HorizontalResolution;

                    // This constructor draws img[0] scaled onto the new bitmap, but the Clear
                    // below wipes it out, so only the requested size matters here.
                    using (Bitmap bmp = new Bitmap(img[0], newWidth, newHeight))
                    {
                        bmp.SetResolution(widthR, heightR);
                        Graphics graphics = Graphics.FromImage(bmp);
                        // Color.Empty has all four ARGB components at zero, so any area no tile
                        // covers stays transparent black.
                        graphics.Clear(Color.Empty);

                        int count = 0; 

                        for (int i = 0; i < n; i++)
                        {
                            for (int j = 0; j < n; j++)
                            {
                                graphics.DrawImage(img[count++], j * width, i * height);
                            }
                        }
                        graphics.Dispose();

                        // Saved with the default JPEG settings of Image.Save, unlike BmpToJpg,
                        // which passes an encoder parameter.
                        bmp.Save(filename + ".jpg", ImageFormat.Jpeg);
                    }
                }
                finally
                {
                    // Runs after success and failure alike. Disposing the images releases the file
                    // locks that Image.FromFile holds, and File.Delete below needs those locks
                    // gone.
                    foreach (var i in img)
                        if (i != null)
                            i.Dispose();

                    //изображения для объединения удалить
                    foreach (var p in part)
                        File.Delete(p);
                }
                // Reached only when the save succeeded; by this point the tile files are already
                // deleted.
                return filename + ".jpg";
            }
            catch (Exception ex)
            {
                AppComHelper.MSF.WriteError("UniteImages", ex, false);
            }
            return string.Empty;
        }

        /// <summary>
        /// Loads filename.bmp, redraws it on a new 300 dpi bitmap of the same pixel size,
        /// optionally rotates it, writes filename.jpg with the jpeg encoder, then deletes the bmp.
        /// Returns the jpg name, or null after logging any exception, in which case the bmp stays
        /// on disk.
        /// </summary>
        private static string BmpToJpg(string filename, int orientV)
        {
            try
            {
                using (Bitmap bmp = new Bitmap(filename + ".bmp"))
                {
                    using (Bitmap newBitmap = new Bitmap(bmp.Width, bmp.Height))
                    {
                        newBitmap.SetResolution(300, 300);
                        using (Graphics graphics = Graphics.FromImage(newBitmap))
                        {
                            graphics.Clear(Color.Empty);
                            // DrawImage given only a position draws at the image's physical size,
                            // so the drawn size depends on the bmp's own resolution compared with
                            // the 300 dpi set on the target.
                            graphics.DrawImage(bmp, 0, 0);

                            var myEncoderParameters = new EncoderParameters(1);
                            myEncoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, 80L);
                            var myImageCodecInfo = GetEncoder(ImageFormat.Jpeg);
                            // orientV is cast straight to RotateFlipType: 1, 2 and 3 are quarter,
                            // half and three-quarter turns, and 4 to 7 add a horizontal flip. 0
                            // and negative values skip rotation.
                            if (orientV > 0)
                                newBitmap.RotateFlip((RotateFlipType)orientV);

                            newBitmap.Save(filename + ".jpg", myImageCodecInfo, myEncoderParameters);
                        }
                    }
                }

                // Deleted only after the using blocks have disposed the Bitmap built from the
                // file, because that Bitmap keeps the file locked until it is disposed.
                File.Delete(filename + ".bmp");
                return filename + ".jpg";

            }
            catch (Exception ex)
            {
                AppComHelper.MSF.WriteError("BmpToJpg", ex, true);
            }
            return null;
        }

        /// <summary>
        /// Scans the installed GDI+ encoders for one whose FormatID equals the format's Guid, and
        /// returns null if none matches.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID == format.Guid)
                    return codec;
            }
            return null;
        }

        /// <summary>
        /// Rasterises filename.emf into a 24-bit bitmap at 200 dpi and saves filename.jpg. width
        /// and height are treated as millimetres, since each is multiplied by dpi / 25.4. For
        /// example, 210 gives 210 * 200 / 25.4, about 1653.5, before MSF.ConvertToInt32 turns it
        /// into a whole number.
        /// </summary>
        private static string EmfToJpg(string filename, double width, double height)
        {
            int dpi = 200;
            int w = AppComHelper.MSF.ConvertToInt32(width * (dpi / 25.4));
            int h = AppComHelper.MSF.ConvertToInt32(height * (dpi / 25.4));

            using (Metafile metafile = new Metafile(filename + ".emf"))
            {
                using (Bitmap bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb))
                {

                    bmp.SetResolution(dpi, dpi);
                    using (Graphics graphics = Graphics.FromImage(bmp))
                    {
                        graphics.Clear(Color.Empty);
                        // The whole metafile is stretched over the whole bitmap, so the output's
                        // aspect ratio comes from width and height, not from the metafile.
                        Rectangle src = new Rectangle(0, 0, metafile.Width, metafile.Height);
                        Rectangle dst = new Rectangle(0, 0, bmp.Width, bmp.Height);
                        graphics.DrawImage(metafile, dst, src, GraphicsUnit.Pixel);
                        bmp.Save(filename + ".jpg", ImageFormat.Jpeg);
                    }
                }
            }

            return filename + ".jpg";
        }

        /// <summary>
        /// Starts at 300 dpi and lowers it in steps of 10 until neither side, converted from
        /// millimetres to pixels, is over 7000. For 841 by 1189, a dpi of 150 still gives about
        /// 7021.7 for the height, so 140 is returned, which gives about 6553.5. For positive sizes
        /// the loop stops at dpi 0 at the latest, where both values are 0.
        /// </summary>
        private static int GetDPI(int width, int height)
        {
            int dpi = 300;

            int w = AppComHelper.MSF.ConvertToInt32(dpi * width / 25.4);
            int h = AppComHelper.MSF.ConvertToInt32(dpi * height / 25.4);

            while (h > 7000 || w > 7000)
            {
                dpi = dpi - 10;

                w = AppComHelper.MSF.ConvertToInt32(dpi * width / 25.4);
                h = AppComHelper.MSF.ConvertToInt32(dpi * height / 25.4);
            }

            return dpi;

        }


        /// <summary>
        /// Fixes the bit count at 24 and passes zero for both native handle arguments. Returns true
        /// only for a nonzero native result; an exception is logged and reported as false.
        /// </summary>
        public static bool LoadMapToPicture(int hMap, int handle, ref AppComHelper.DFrame dframe, 
            int scale, int resolution, string filename)
        {
            try
            {
                return LoadMapToPicture(hMap, 0, ref dframe, 24, scale, resolution, filename, 0) != 0;
            }
            catch(Exception ex)
            {
                AppComHelper.MSF.WriteError("LoadMapToPicture", ex, true);
            }
            return false;
        }

        //Преобразование координат из пикселов в мкм
        public static int Pix2Mkm(int pix)
        {
            // Multiplies by 250, so 4 becomes 1000; inputs above 8,589,934 give results beyond the
            // int range.
            return pix * 250;
        }

        /// <summary>
        /// Copies the name text at once; a zero pointer gives an empty string rather than null.
        /// </summary>
        public static string netGetMapName(int hMap)
        {
            IntPtr ptr = mapGetMapName(hMap); 
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                 return Marshal.PtrToStringAnsi(ptr);           
            }
        }

        /// <summary>
        /// number is passed through unchanged, so the library's answer for that number decides the
        /// result, and a zero pointer gives an empty string.
        /// </summary>
        public static string netGetListName(int hMap, int number)
        {
            IntPtr ptr = mapGetListName(hMap, number);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        public static string netListName(int hObj)
        {
            IntPtr ptr = mapListName(hObj);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        public static string netSegmentName(int hobj)
        {
            IntPtr ptr = mapSegmentName(hobj);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        public static string netGetLayerName(int hmap, int number)
        {
            IntPtr ptr = mapGetLayerName(hmap, number);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        public static string netObjectName(int hobj)
        {
            IntPtr ptr = mapObjectName(hobj);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        public static string netSemanticName(int hobj, int number)
        {
            IntPtr ptr = mapSemanticName(hobj, number);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        /// <summary>
        /// The library is told the buffer holds 256 characters through sb.Capacity. A zero return
        /// gives an empty string, not null, so "no value" and "empty value" look the same to
        /// callers.
        /// </summary>
        public static string netSemanticValueFullName(int hobj, int number)
        {
            StringBuilder sb = new StringBuilder(256);
            if (mapSemanticValueFullName(hobj, number, sb, sb.Capacity) == 0)
                return "";
            return sb.ToString();
        }

        public static string netSemanticValue(int hobj, int number)
        {
            StringBuilder sb = new StringBuilder(256);
            if (mapSemanticValue(hobj, number, sb, sb.Capacity) == 0)
                return "";
            return sb.ToString();
        }

        public static string netSemanticValueName(int hobj, int number)
        {
            StringBuilder sb = new StringBuilder(256);
            if (mapSemanticValueName(hobj, number, sb, sb.Capacity) == 0)
                return "";
            return sb.ToString();
        }

        /// <summary>
        /// Deletes every semantic entry with the given code. The number is looked up again after
        /// each delete, and the loop ends once the lookup returns 0 or less. With matches at
        /// numbers 3 and 5, entry 3 is deleted first, and the fresh lookup then finds whichever
        /// match is left.
        /// </summary>
        public static void mapSemanticCleare(int hobj, int code)
        {
            int num = mapSemanticNumber(hobj, code);
            for (; num > 0; num = mapSemanticNumber(hobj, code))
                mapDeleteSemantic(hobj, num);
        }
        /// <summary>
        /// The cast truncates toward zero, so 12.9 gives 12 and -3.7 gives -3. The second argument
        /// is passed on as the number argument of mapSemanticDoubleValue.
        /// </summary>
        public static int netSemanticLongValue(int hobj, int code)
        {
            return (int)mapSemanticDoubleValue(hobj, code);
        }

        /// <summary>
        /// Writes a semantic value only when needed and reports whether it wrote. A code that is
        /// not found (number 0) is appended. An existing entry is overwritten only when its current
        /// text differs from place, and equal text returns false. True means an append or a set
        /// call was made; the native result of that call is not returned.
        /// </summary>
        public static bool mapSemanticUpdate(int hobj, int code, string place, int maxsize = 0)
        {
            int number = mapSemanticNumber(hobj, code);
            if (number == 0)
            {
                mapAppendSemantic(hobj, code, place, maxsize);
                return true;
            }
            else
            {
                // string.Equals compares ordinally and case-sensitively, so "10" and "10.0" count
                // as different and trigger a rewrite.
                if (!netSemanticValue(hobj, number).Equals(place))
                {
                    mapSetSemanticValue(hobj, number, place, maxsize);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Makes two native calls, one per axis, for the same point number and subject.
        /// </summary>
        public static AppComHelper.DOUBLEPOINT mapPointPlane(int hobj, int number, int subject)
        {
            return new AppComHelper.DOUBLEPOINT(mapXPlane(hobj, number, subject),
                                mapYPlane(hobj, number, subject));

        }

        /// <summary>
        /// Unpacks the point; overload resolution sends the call to the import, since X and Y are
        /// doubles.
        /// </summary>
        public static int mapAppendPointPlane(int hobj, AppComHelper.DOUBLEPOINT point, int subject)
        {
            return mapAppendPointPlane(hobj, point.X, point.Y, subject);
        }


        public static int mapUpdatePointPlane(int hobj, AppComHelper.DOUBLEPOINT point,
            int number, int subject)
        {
            return mapUpdatePointPlane(hobj, point.X, point.Y, number, subject);
        }

        /// <summary>
        /// length starts at 0, so a call that fails without writing to it returns 0.
        /// </summary>
        public static double mapSideLength(int hobj, int number, int subject)
        {
            double length = 0;
            mapSideLengthEx(hobj, number, subject, ref length);
            return length;
        }

        /// <summary>
        /// azimuth starts at 0, so a call that leaves it untouched returns 0.
        /// </summary>
        public static double mapSideAzimuth(int hobj, int number, int subject)
        {
            double azimuth = 0;
            mapSideAzimuthEx(hobj, number, subject, ref azimuth);
            return azimuth;
        }

        public static string netGetSiteFileName(int hMap, int hSite)
        {

            IntPtr ptr = mapGetSiteFileName(hMap, hSite);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        public static string netGetSiteName(int hMap, int hSite)
        {
            IntPtr ptr = mapGetSiteName(hMap, hSite);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        /// <summary>
        /// Finds the site that holds the object first; a site identifier of 0 returns an empty
        /// string without a second call.
        /// </summary>
        public static string netGetSiteFileNameByObject(int hMap, int hObj)
        {
            int hsite = mapGetObjectSiteIdent(hMap, hObj);
            if (hsite == 0) return string.Empty;
            else return netGetSiteFileName(hMap, hsite);
        }

        /// <summary>
        /// Supplies its own native buffer of 255 spaces plus a terminator, allocated with
        /// StringToHGlobalAnsi and freed in the finally block on every path. length is forwarded to
        /// mapGetText as given. Returns the text read back on a nonzero result and null otherwise,
        /// unlike the other wrappers, which return an empty string.
        /// </summary>
        public static string netGetText(int hObj, int length, int subject)
        {
            IntPtr ptr = Marshal.StringToHGlobalAnsi(new string(' ', 255));
            try
            {
                if (mapGetText(hObj, ptr, length, subject) != 0)
                {
                    if (ptr != IntPtr.Zero)
                    {
                        return Marshal.PtrToStringAnsi(ptr);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return null;
        }

        /// <summary>
        /// text is marshaled as ANSI, so characters outside the current code page may not reach the
        /// library unchanged. The return is the text at the pointer the library hands back, or an
        /// empty string for a zero pointer.
        /// </summary>
        public static string netPutText(int hObj, string text, int subject)
        {
            IntPtr ptr = mapPutText(hObj, text, subject);
            if (ptr == IntPtr.Zero) return string.Empty;
            else return Marshal.PtrToStringAnsi(ptr);
        }

        /// <summary>
        /// Allocates an unmanaged block the size of LOGFONT, lets the library fill it, and copies
        /// it into font before the finally block frees it. font is copied even when the result is
        /// 0, so callers check the result before relying on font.
        /// </summary>
        public static int netGetRscObjectFont(int hRsc, int incode, out LOGFONT font, VT viewtype)
        {
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LOGFONT)));
            try
            {
                int result = mapGetRscObjectFont(hRsc, incode, p, viewtype);
                font = (LOGFONT)Marshal.PtrToStructure(p, typeof(LOGFONT));
                return result;
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
        }

        /// <summary>
        /// The same copy-at-once pattern: the resource name pointer is read into a managed string,
        /// or an empty string for zero.
        /// </summary>
        public static string netGetRscName(int hRsc)
        {
            IntPtr ptr = mapGetRscName(hRsc);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        public static string netGetRscSemanticNameByNumber(int hrsc, int number)
        {
            IntPtr ptr = mapGetRscSemanticNameByNumber(hrsc, number);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        public static string netGetRscLocalName(int hRsc, OBJLOCAL local, int language)
        {
            IntPtr ptr = mapGetRscLocalName(hRsc, local, language);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        /// <summary>
        /// code and number are passed through unchanged, and a zero pointer gives an empty string.
        /// </summary>
        public static string netGetRscSemanticClassificatorName(int hRsc, int code, int number)
        {
            IntPtr ptr = mapGetRscSemanticClassificatorName(hRsc, code, number);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        /// <summary>
        /// Goes through the UTF-16 import with a 256-character StringBuilder instead of the ANSI
        /// pointer import mapGetRscObjectKey; a zero return gives an empty string.
        /// </summary>
        public static string netGetRscObjectKey(int hrsc, int incode)
        {
            StringBuilder sb = new StringBuilder(256);
            if (mapGetRscObjectKeyUn(hrsc, incode, sb, sb.Capacity) == 0)
                return "";
            return sb.ToString();
        }

        /// <summary>
        /// Same buffer pattern as netGetRscObjectKey, through mapGetRscObjectNameUn.
        /// </summary>
        public static string netGetRscObjectName(int hRsc, int incode)
        {
            StringBuilder sb = new StringBuilder(256);
            if (mapGetRscObjectNameUn(hRsc, incode, sb, sb.Capacity) == 0)
                return "";
            return sb.ToString();
        }

        public static string netGetRscSemanticKey(int hRsc, int semcode)
        {
            IntPtr ptr = mapGetRscSemanticKey(hRsc, semcode);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }


        /// <summary>
        /// Fills obj through the reference and returns its Name. On a zero result the return is
        /// empty, and obj holds whatever the call left in it.
        /// </summary>
        public static string netGetRscObject(int hrsc, int incode, ref RSCOBJECT obj)
        {

            if (mapGetRscObject(hrsc, incode, ref obj) == 0)
                return string.Empty;
            return obj.Name;
        }

        public static string netGetRscSegmentName(int hRsc, int number)
        {
            IntPtr ptr = mapGetRscSegmentName(hRsc, number);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        /// <summary>
        /// number is forwarded as given, and a zero pointer gives an empty string.
        /// </summary>
        public static string netGetRstName(int hMap, int number)
        {
            IntPtr ptr = mapGetRstName(hMap, number);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        /// <summary>
        /// Same pattern as netGetRstName, for the list that mapOpenMtrForMap and mapGetMtrCount
        /// work with.
        /// </summary>
        public static string netGetMtrName(int hMap, int number)
        {
            IntPtr ptr = mapGetMtrName(hMap, number);
            if (ptr == IntPtr.Zero)
                return string.Empty;
            else
            {
                return Marshal.PtrToStringAnsi(ptr);
            }
        }

        #endregion
    }//class
}//namespace
