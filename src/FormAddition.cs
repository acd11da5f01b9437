/*
 * Small borderless tool window that changes text sizes in the map's resource and moves
 * point-number labels on the map held by the MyTask it receives. Two handlers set a new text
 * height on fixed lists of resource objects from the numeric fields and write each changed image
 * back with mapSetRscObjectImage. A third handler walks area objects, selects what lies in each
 * area, and places number labels at a scale-dependent distance from their points. All handlers
 * work through myTask's HMap and HSite handles and end by redrawing myTask.MapWindow.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AppComHelper;

namespace IxroTor
{
    /// <summary>
    /// Форма дополнительных настроек: размеры подписей и расположение номеров точек во врезках
    /// </summary>
    public partial class FormAddition : Form
    {
        /// <summary>
        /// Source of the map handle, site handle and map window that every handler uses.
        /// </summary>
        private MyTask  myTask;
        /// <summary>
        /// Screen position supplied by the caller, applied in FormAddition_Shown since the designer
        /// sets StartPosition to Manual.
        /// </summary>
        private Point   point;

        public FormAddition(Point point, MyTask myTask)
		{
            InitializeComponent();
			this.point	= point;
			this.myTask	= myTask;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
            Dispose();
        }

        /// <summary>
        /// Each exterior code is turned into an internal code and its image type and parameters are
        /// read. TEXT images get a new height, and DRAW images change only when their element is
        /// text. Any other type is skipped.
        /// </summary>
        private void btnHeightNumber_Click(object sender, EventArgs e)
        {
            var idRsc = MapAccess.mapGetRscIdent(myTask.HMap, myTask.HSite);
            int[] excodes = { 40101003, 40104001, 40104002, 40104003, 40104004 };
            foreach (var currentExcode in excodes)
            {
                var incode = MapAccess.mapRscObjectCode(myTask.HMap, currentExcode, OBJLOCAL.TITLE);
                var imgType = MapAccess.mapGetRscObjectFunction(idRsc, incode);
                var paramsPtr = MapAccess.mapGetRscObjectParameters(idRsc, incode);
                switch(imgType)
                {
                    case IMG.TEXT:
                        var textParams = IMGTEXT.Create(paramsPtr);
                        // The designer limits the field to 1.0–5.0 in steps of 0.1, so 3.0 becomes
                        // 3000. With one decimal place the int cast drops nothing.
                        textParams.Height = (int)(numUpDownHeightNumber.Value * 1000);
                        var textSize = Marshal.SizeOf(textParams);
                        // Unmanaged copy of the struct for the native call. The finally block
                        // frees it even when mapSetRscObjectImage throws.
                        var textImg = Marshal.AllocHGlobal(textSize);
                        try
                        {
                            // false is passed because the buffer is newly allocated and holds no
                            // old structure to release.
                            Marshal.StructureToPtr(textParams, textImg, false);
                            MapAccess.mapSetRscObjectImage(idRsc, incode, textSize, (int)imgType, textImg);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(textImg);
                        }
                        break;
                    case IMG.DRAW:
                        var outParams = new object();
                        // Create returns the draw header and puts the element in outParams. Only a
                        // text element is rewritten; other draw elements stay as they are.
                        var drawParams = IMGDRAW.Create(paramsPtr, out outParams);
                        if (drawParams.GetImageType() == IMG.TEXT)
                        {
                            var drawText = (IMGDRAWTEXT)outParams;
                            drawText.Parm.Height = (int)(numUpDownHeightNumber.Value * 1000);
                            var drawSize = Marshal.SizeOf(drawText);
                            var drawImg = Marshal.AllocHGlobal(drawSize);
                            try
                            {
                                Marshal.StructureToPtr(drawText, drawImg, false);
                                // The type passed is still the outer DRAW type, with the size of
                                // the IMGDRAWTEXT struct.
                                MapAccess.mapSetRscObjectImage(idRsc, incode, drawSize, (int)imgType, drawImg);
                            }
                            finally
                            {
                                Marshal.FreeHGlobal(drawImg);
                            }
                        }
                        break;
                }
            }
            // A single redraw follows all the codes, whether or not any image changed.
            myTask.MapWindow.UpdateWindow();
        }

        /// <summary>
        /// Same steps as btnHeightNumber_Click, using a different code list and taking the height
        /// from numUpDownHeightDefinition.
        /// </summary>
        private void btnHeightDefinition_Click(object sender, EventArgs e)
        {
            var idRsc = MapAccess.mapGetRscIdent(myTask.HMap, myTask.HSite);
            int[] excodes = { 40105001, 40105002, 40105004, 40105005, 40105006, 40105007 };
            foreach (var currentExcode in excodes)
            {
                var incode = MapAccess.mapRscObjectCode(myTask.HMap, currentExcode, OBJLOCAL.TITLE);
                var imgType = MapAccess.mapGetRscObjectFunction(idRsc, incode);
                var paramsPtr = MapAccess.mapGetRscObjectParameters(idRsc, incode);
                switch (imgType)
                {
                    case IMG.TEXT:
                        var textParams = IMGTEXT.Create(paramsPtr);
                        textParams.Height = (int)(numUpDownHeightDefinition.Value * 1000);
                        var textSize = Marshal.SizeOf(textParams);
                        var textImg = Marshal.AllocHGlobal(textSize);
                        try
                        {
                            Marshal.StructureToPtr(textParams, textImg, false);
                            MapAccess.mapSetRscObjectImage(idRsc, incode, textSize, (int)imgType, textImg);
                        }
                        finally
                        {
                            Marshal.FreeHGlobal(textImg);
                        }
                        break;
                    case IMG.DRAW:
                        var outParams = new object();
                        var drawParams = IMGDRAW.Create(paramsPtr, out outParams);
                        if (drawParams.GetImageType() == IMG.TEXT)
                        {
                            var drawText = (IMGDRAWTEXT)outParams;
                            drawText.Parm.Height = (int)(numUpDownHeightDefinition.Value * 1000);
                            var drawSize = Marshal.SizeOf(drawText);
                            var drawImg = Marshal.AllocHGlobal(drawSize);
                            try
                            {
                                Marshal.StructureToPtr(drawText, drawImg, false);
                                MapAccess.mapSetRscObjectImage(idRsc, incode, drawSize, (int)imgType, drawImg);
                            }
                            finally
                            {
                                Marshal.FreeHGlobal(drawImg);
                            }
                        }
                        break;
                }
            }
            myTask.MapWindow.UpdateWindow();
        }

        private void btnNumberLocation_Click(object sender, EventArgs e)
        {
            // Scale denominator used until an area has a scale semantic. After that, areas without
            // one keep the last value read.
            int scale = 500;
            MapAccess.mapGetRscIdent(myTask.HMap, myTask.HSite);

            // These three object handles and the selection context are reused for every search and
            // are released in the finally block.
            var mapAreaId = MapAccess.mapCreateSiteObject(myTask.HMap, myTask.HSite, KIND.IDDOUBLE2, 0);
            var mapAreaPointId = MapAccess.mapCreateSiteObject(myTask.HMap, myTask.HSite, KIND.IDDOUBLE2, 0);
            var mapAreaNumberId = MapAccess.mapCreateSiteObject(myTask.HMap, myTask.HSite, KIND.IDDOUBLE2, 0);
            var mapSelectId = MapAccess.mapCreateSiteSelectContext(myTask.HMap, myTask.HSite);
            try
            {
                // The first call uses FIRST and later calls use NEXT. The loop stops when the
                // search returns 0.
                for (SEEKTYPE seek = SEEKTYPE.FIRST; MapAccess.mapTotalSeekObject(myTask.HMap, mapAreaId, seek) > 0; seek = SEEKTYPE.NEXT)
                {
                    if (MapAccess.mapObjectExcode(mapAreaId) != 40101001) continue;

                    // Выделение объектов площадной ситуации и получение масштаба врезки
                    MapAccess.mapSelectSeekArea(mapSelectId, mapAreaId, 0.0, 0, 1, 0, 0);
                    var semanticNum = MapAccess.mapSemanticNumber(mapAreaId, 9); //{ Масштаб знаменателя }
                    // A zero semantic number means the area has no such semantic, so scale is left
                    // unchanged.
                    if (semanticNum != 0) scale = MapAccess.netSemanticLongValue(mapAreaId, semanticNum);

                    // Walks the objects that mapSelectSeekArea placed in the selection context for
                    // the current area.
                    for (var seek2 = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(myTask.HMap, myTask.HSite, mapAreaPointId, mapSelectId, seek2) > 0; seek2 = SEEKTYPE.NEXT)
                    {
                        var excode = MapAccess.mapObjectExcode(mapAreaPointId);
                        // Пересчет номера точки
                        if (excode == 40102001 || excode == 40102002 || excode == 40102003)
                        {
                            semanticNum = MapAccess.mapSemanticNumber(mapAreaPointId, 32803); //{Номер точки}
                            if (semanticNum != 0)
                            {
                                var number = MapAccess.netSemanticLongValue(mapAreaPointId, semanticNum);
                                // The point's number semantic is used as the key to find its
                                // number label; a point without a label is left alone.
                                if (MapAccess.mapSeekSiteObject(myTask.HMap, myTask.HSite, mapAreaNumberId, number) == 0) continue;
                                // The first point of the point object is the anchor. The angle
                                // comes from the label's current first point and this anchor.
                                var pPoint = MapAccess.mapPointPlane(mapAreaPointId, 1, 0);
                                var dAngle = Geometry.GetDirectionalAngle(MapAccess.mapPointPlane(mapAreaNumberId, 1, 0), pPoint);
                                // Offset length is 4 × scale / 1000, giving 2.0 at scale 500 and
                                // 8.0 at scale 2000. Cos gives the X part and sin the Y part.
                                var X = pPoint.X + Math.Cos(dAngle) * 4 * scale / 1000;
                                var Y = pPoint.Y + Math.Sin(dAngle) * 4 * scale / 1000;
                                MapAccess.mapUpdatePointPlane(mapAreaNumberId, X, Y, 1, 0);
                                // Both label points get the same coordinates, and the commit then
                                // stores the moved label.
                                MapAccess.mapUpdatePointPlane(mapAreaNumberId, X, Y, 2, 0);
                                MapAccess.mapCommitObject(mapAreaNumberId);
                            }
                        }
                    }
                }
                // Redraws only when the whole walk finishes without an exception.
                myTask.MapWindow.UpdateWindow();
            }
            finally
            {
                // Frees every handle created above, including when the loop throws.
                MapAccess.mapFreeObject(mapAreaId);
                MapAccess.mapFreeObject(mapAreaNumberId);
                MapAccess.mapFreeObject(mapAreaPointId);
                MapAccess.mapDeleteSelectContext(mapSelectId);
            }
        }

        private void FormAddition_Shown(object sender, EventArgs e)
        {
            // Moves the form to the position given to the constructor once it is first displayed.
            Location = point;
        }
    }
}
