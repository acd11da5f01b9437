// Базовое действие выбора на карте и разделение многоконтурного объекта на контуры
using System;
using System.Windows.Forms;

namespace IxroTor
{
    /// <summary>
    /// Базовый класс действий выбора объектов задачи MyTask
    /// </summary>
    public class TMyActionSelect : PanAction
    {
        protected MyTask myTask;

        public TMyActionSelect(PanTask task, int ident)
            : base(task, ident)
        {
            myTask = (MyTask)task;
        }
    }

    /// <summary>
    /// Разделение многоконтурного объекта: каждый контур (по порядку) становится отдельным объектом
    /// с семантикой исходного; объекты, объединенные в многоконтурный (34005 или 34006 и 34007), разъединяются.
    /// У всех частей снимаются связь и код контура 34007
    /// </summary>
    public class TMyActionSelectContoursDivide : TMyActionSelect
    {
        public TMyActionSelectContoursDivide(PanTask task, int ident)
            : base(task, ident) { }
        ~TMyActionSelectContoursDivide()//Destructor
        {
            this.Dispose(false);
        }
        //------
        public override void Comment()
        {
            myTask.MapWindow.SetMessage("Выберите многоконтурный объект");
        }
        //------
        public override int SelectObject(int aObj)
        {
            if (aObj == 0)
                return 1;
            //только на главной карте
            if (MapAccess.mapGetObjectSiteIdent(HMap, aObj) != HMap)
            {
                MessageBox.Show("Выделяйте объекты только на основной карте");
                return 1;
            }
            int hObj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
            int context = MapAccess.mapCreateSiteSelectContext(HMap, HMap);
            try
            {
                // aObj is the host's handle, so the object is worked on through its own copy
                if (MapAccess.mapSeekSiteObject(HMap, HMap, hObj, MapAccess.mapObjectKey(aObj)) == 0)
                    return 1;
                MainDll.general.ClassBorder border = MPLF.CreateMultiContour(hObj, false);
                // the merge links objects by the GUID of the part (34006) or else of the object (34005), numbered in 34007
                int link = MapAccess.mapSemanticNumber(hObj, 34006) != 0 ? 34006 : 34005, linked = 0;
                if (MapAccess.mapSemanticNumber(hObj, link) != 0 && MapAccess.mapSemanticNumber(hObj, 34007) != 0)
                {
                    MapAccess.mapSelectSemanticAppend(context, SemHow.CMEQUAL, link, MapAccess.netSemanticValue(hObj, MapAccess.mapSemanticNumber(hObj, link)));
                    linked = MapAccess.mapSeekSelectObjectCount(HMap, context);
                }
                if (linked < 2 && (MapAccess.mapObjectLocal(hObj) != OBJLOCAL.SQUARE || border.Contours.Count < 2))
                {
                    MessageBox.Show("Объект не является многоконтурным");
                    return 1;
                }
                if (MessageBox.Show(string.Format("Разделить объект на {0} контура(ов)?", linked > 1 ? linked : border.Contours.Count), "Внимание!!!",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    return 1;
                if (linked > 1)
                {
                    for (SEEKTYPE seek = SEEKTYPE.FIRST; MapAccess.mapSeekSelectObject(HMap, hObj, context, seek) > 0; seek = SEEKTYPE.NEXT)
                    {
                        MapAccess.mapSemanticCleare(hObj, link);
                        MapAccess.mapSemanticCleare(hObj, 34007);
                        MapAccess.mapCommitObject(hObj);
                    }
                    myTask.MapWindow.UpdateWindow();
                    return 1;
                }
                // The copies take the whole record (code, layer, semantics), then get their own contour
                byte[] blob = new byte[MapAccess.mapGetObjectRecordLength(hObj)];
                MapAccess.mapGetObjectRecord(hObj, blob, blob.Length);
                for (int i = 1; i < border.Contours.Count; i++)
                {
                    int hCopy = MapAccess.mapPutObjectRecord(HMap, HMap, blob, blob.Length, 0);
                    try
                    {
                        MapAccess.mapSemanticCleare(hCopy, link);
                        MapAccess.mapSemanticCleare(hCopy, 34007);
                        MPLF.UpdateObject(HMap, hCopy, border.Contours[i]);
                    }
                    finally
                    {
                        MapAccess.mapFreeObject(hCopy);
                    }
                }
                MapAccess.mapSemanticCleare(hObj, link);
                MapAccess.mapSemanticCleare(hObj, 34007);
                MPLF.UpdateObject(HMap, hObj, border.Contours[0]);
            }
            catch (Exception err)
            {
                AppComHelper.MSF.WriteError("Divide", err, false);
            }
            finally
            {
                MapAccess.mapFreeObject(hObj);
                MapAccess.mapDeleteSelectContext(context);
            }
            myTask.MapWindow.UpdateWindow();
            return 1;
        }
    }
}
