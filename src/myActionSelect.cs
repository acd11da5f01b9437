/*
 * Implements map-click actions, all derived from TMyActionSelect, that work on objects picked on
 * the main map. Three classes collect several picks. Each keeps a selection context (GSelect), a
 * counter and a list of object keys; every click toggles the object in or out, and the set is
 * redrawn in blue. A right-click opens a menu whose handlers act on the collected keys and then
 * call Close, which deletes the context and quits. SelectObject relies on GSelect, which is only
 * assigned in Setup. The other classes react to a single click: they check the layer or group,
 * clear a global MSF member, call the task's SetObject and Check methods, and open a form whose
 * result is returned as an int.
 */
using System;
using System.Windows.Forms;
using MainDll;
using System.Drawing;

namespace IxroTor
{
    //----------------------
    //Операции для ситуационного плана
    //----------------------

    /// <summary>
    /// Выделение для объединения объектов в многоконтурный в КартПлан
    /// </summary>
    public class TMyActionSelectObjectsOnMap : TMyActionSelect
    {
        /// <summary>
        /// Number of objects currently in the selection. It goes up on each new pick and down on
        /// each repeated pick. Comment shows this value plus one as the number of the next object
        /// to pick.
        /// </summary>
        int GCountHOBJs;
        /// <summary>
        /// Handle of the selection context. Setup creates it, SelectObject and Paint fill and draw
        /// it, and Close deletes it.
        /// </summary>
        int GSelect;
        /// <summary>
        /// Keys from mapObjectKey of the picked objects, in pick order, kept in step with the
        /// sample in GSelect. The execute handler reads only this list, not the context. Setup
        /// replaces it with an empty list.
        /// </summary>
        private System.Collections.Generic.List<int> ListHOBJ = new System.Collections.Generic.List<int>();
        //---------
        public TMyActionSelectObjectsOnMap(PanTask task, int ident)
            : base(task, ident)
        {
            // Casts the task to MyTask so MapWindow, RGB, StartAction and the GUID helpers are
            // reachable. The cast throws InvalidCastException for any other PanTask.
            myTask = (MyTask)task;
        }
        //-------
        ~TMyActionSelectObjectsOnMap()//Destructor
        {
            // Finalizer forwards to the inherited Dispose with false, the argument the standard
            // dispose pattern uses for a call from a finalizer.
            this.Dispose(false);
        }
        //------
        public override int SelectObject(int aObj)
        {
            // A zero handle means nothing was hit. The method returns 1 with no change, the same
            // value every path of this method returns.
            if (aObj == 0)
                return 1;
            //только на главной карте
            if (MapAccess.mapGetObjectSiteIdent(HMap, aObj) != HMap)
            {
                // An object whose site ident differs from HMap is refused with a message, and the
                // selection and counter stay unchanged.
                System.Windows.Forms.MessageBox.Show("Выделяйте объекты только на основной карте");
                return 1;
            }
            // The layer filter depends on the current view mode: kp1 accepts only layer "УЧАСТОК"
            // and kp2 only "ЗОНЫ". Any other mode skips this switch and accepts objects from every
            // layer of the main map.
            switch (AppComHelper.MSF.GetVP)
            {
                case AppComHelper.VP.VP_kp1:
                    //только "УЧАСТКИ"
                    if (!SearchObjectInSegment(aObj, "УЧАСТОК", null))
                    {
                        System.Windows.Forms.MessageBox.Show("Выделяйте объекты слоя \"УЧАСТОК\"");
                        return 1;
                    }
                    break;
                case AppComHelper.VP.VP_kp2:
                    if (!SearchObjectInSegment(aObj, "ЗОНЫ", null))
                    {
                        System.Windows.Forms.MessageBox.Show("Выделяйте объекты слоя \"ЗОНЫ\"");
                        return 1;
                    }
                    break;
            }
            //проверим нет ли его в списке и что он только один
            Boolean isfind = false;
            // The duplicate check runs only when the context already holds objects, so the first
            // click goes straight to the add branch.
            if (MapAccess.mapSeekSelectObjectCount(HMap, GSelect) > 0)
            {
                // Temporary handle that mapSeekSelectObject fills with each selected object in
                // turn. The finally block frees it even if the walk throws.
                int hobj_temp = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                try
                {
                    // Starts with FIRST, then asks for NEXT until the seek returns 0. A match does
                    // not break the loop, so every selected object is visited.
                    for (SEEKTYPE type = SEEKTYPE.FIRST;
                        (MapAccess.mapSeekSelectObject(HMap, hobj_temp, GSelect, type)) > 0;
                        type = SEEKTYPE.NEXT)
                    {
                        // Compares by key, because aObj and hobj_temp are separate handles and
                        // only the keys can show that they refer to the same map object.
                        if (MapAccess.mapObjectKey(aObj) == MapAccess.mapObjectKey(hobj_temp))
                        {
                            isfind = true;
                        }
                    }
                }
                finally
                {
                    MapAccess.mapFreeObject(hobj_temp);
                }
            }

            // Picking toggles the object. A new object is added to the list and the sample, and a
            // repeated one is removed. For example, picking A, then B, then A again leaves the
            // count at 1 and the list as [B], and the prompt reads "Выделите объект 2".
            if (!isfind)
            {
                GCountHOBJs++;
                // Comment is called after the counter changes, so the prompt already shows the
                // updated number.
                Comment();
                ListHOBJ.Add(MapAccess.mapObjectKey(aObj));
                // The sample is addressed by the list name from netGetListName(HMap, 1) together
                // with the object key, not by handle, so it matches the keys stored in ListHOBJ.
                MapAccess.mapSelectSample(GSelect, MapAccess.netGetListName(HMap, 1), MapAccess.mapObjectKey(aObj));
            }
            else
            {
                GCountHOBJs--;
                Comment();
                // List.Remove drops the first equal key and does nothing if the key is absent.
                ListHOBJ.Remove(MapAccess.mapObjectKey(aObj));
                //-----перерисуем все выделенные объекты
                MapAccess.mapUnselectSample(GSelect, MapAccess.netGetListName(HMap, 1), MapAccess.mapObjectKey(aObj));

            }
            // After every add or remove, the whole context is redrawn in blue (RGB 0, 0, 255)
            // relative to the current map window point, so removed objects lose their highlight at
            // once.
            AppComHelper.DOUBLEPOINT m_current_point = myTask.MapWindow.GetMapWindowPoint();
            MapAccess.mapViewSelect(HMap, myTask.MapWindow.GetHandle(), ref m_current_point, GSelect,
                                            myTask.RGB(0, 0, 255), PPLACE.PLANE);
            return 1;
        }
        //------
        public override void Comment()
        {
            // Shows the count plus one. At start the count is 0, so the prompt asks for object 1.
            myTask.MapWindow.SetMessage("Выделите объект " + (GCountHOBJs + 1));
        }
        //------
        public override int Paint(HDC dc, int erase, ref RECT rect)
        {
            //-----перерисуем все выделенные объекты
            AppComHelper.DOUBLEPOINT m_current_point = myTask.MapWindow.GetMapWindowPoint();
            // Draws the same blue selection as SelectObject so the highlight survives window
            // repaints. The dc, erase and rect arguments are not used.
            MapAccess.mapViewSelect(HMap, myTask.MapWindow.GetHandle(), ref m_current_point, GSelect,
                                            myTask.RGB(0, 0, 255), PPLACE.PLANE);
            return 1;
        }
        //------
        public override void Setup()
        {
            // Both site arguments are the main map, matching the main-map-only check in
            // SelectObject. A new context is created on each Setup.
            GSelect = MapAccess.mapCreateSiteSelectContext(HMap, HMap);
            //обнулим список
            MapAccess.mapClearSample(GSelect);
            //выбираем все в sample
            MapAccess.mapSelectObject(GSelect, -1, 0);
            // Resets the key list together with the context, so a restarted action does not carry
            // over keys from an earlier session.
            ListHOBJ = new System.Collections.Generic.List<int>();
        }
        //------
        public void Close()
        {
            // Deletes the context before Quit. GSelect keeps its old value, which no longer names
            // a live context after this call.
            MapAccess.mapDeleteSelectContext(GSelect);
            Quit();
        }
        //------
        public override int RightDown(uint modKeys, ref Point point)
        {
            // A new menu is built on every right-click and shown at the screen cursor position.
            // The point argument is not used. Execute and Cancel route to the two handlers below,
            // and both of them end with Close.
            ContextMenuStrip contextMenuStrip1 = new ContextMenuStrip();
            ToolStripMenuItem menuItem_Execute = new ToolStripMenuItem("Выполнить операцию");
            menuItem_Execute.Click += new EventHandler(ExecuteMenuItem_Click);
            ToolStripMenuItem menuItem_Cancel = new ToolStripMenuItem("Отменить");
            menuItem_Cancel.Click += new EventHandler(CancelMenuItem_Click);
            //----
            contextMenuStrip1.Items.Add(menuItem_Execute);
            contextMenuStrip1.Items.Add(new ToolStripSeparator());
            contextMenuStrip1.Items.Add(menuItem_Cancel);
            contextMenuStrip1.Show(Cursor.Position);
            return 1;
        }
        //------
        private void ExecuteMenuItem_Click(object sender, EventArgs e)
        {
            //добавить в многоконтурный выбранные обьекты
            // Only the two listed view modes do any work. In other modes the action still restarts
            // and closes without changes.
            switch (AppComHelper.MSF.GetVP)
            {
                // For every collected key found on the main map, the parcel GUID is read with
                // Ground.ID. A new ClassParcel is appended to Ground.Parcels only when Ground does
                // not already contain that GUID, so running it again over the same objects adds no
                // duplicates.
                case AppComHelper.VP.VP_kp1:
                    //ищем объекты и ставим семантику
                    int h_cr_template = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                    try
                    {
                        foreach (int h in ListHOBJ)
                        {
                            // Keys for which mapSeekSiteObject returns 0 are skipped without a
                            // message.
                            if (MapAccess.mapSeekSiteObject(HMap, HMap, h_cr_template, h) != 0)
                            {
                                Guid guid = myTask.GetParcelGUID(h_cr_template, AppComHelper.MSF.Ground.ID);
                                //не нашла без записи id_parent
                                if (!AppComHelper.MSF.Ground.ParcelContains(guid))
                                {
                                    MainDll.MP.ClassParcel cp = new MainDll.MP.ClassParcel(AppComHelper.MSF.Ground.ID, guid);
                                    AppComHelper.MSF.Ground.Parcels.Add(cp);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The template handle is freed in finally even if a GUID lookup or
                        // ParcelContains throws.
                        MapAccess.mapFreeObject(h_cr_template);
                    }
                    //обновить KartPlan
                    myTask.StartAction();
                    break;
                // Same loop for zones: zone GUIDs read with Zones.ID that Zones does not contain
                // yet are passed to PACH.ZoneAppendSemantic together with the map object.
                case AppComHelper.VP.VP_kp2:
                    //ищем объекты и ставим семантику
                    int hObj = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                    try
                    {
                        foreach (int h in ListHOBJ)
                        {
                            if (MapAccess.mapSeekSiteObject(HMap, HMap, hObj, h) != 0)
                            {
                                Guid guid = myTask.GetZoneConturGUID(hObj, AppComHelper.MSF.Zones.ID);
                                //не нашла без записи id_parent
                                if (!AppComHelper.MSF.Zones.ZoneContains(guid))
                                {
                                    // hObj is reused on every pass, so the call receives the
                                    // object found for the current key.
                                    myTask.PACH.ZoneAppendSemantic(guid, hObj);
                                }
                            }
                        }
                    }
                    finally
                    {
                        MapAccess.mapFreeObject(hObj);
                    }
                    //обновить KartPlan
                    myTask.StartAction();
                    break;
            }
            //-----------         
            Close();
        }
        //------
        private void CancelMenuItem_Click(object sender, EventArgs e)
        {
            // StartAction runs before Close, as in the execute handler, so the previous action is
            // restarted on cancel too.
            myTask.StartAction();
            Close();
        }
        //------
    }//class

    /// <summary>
    /// Выделение для объединения объектов в многоконтурный в КартПлан
    /// </summary>
    public class TMyActionSelectContoursOnMap : TMyActionSelect
    {
        /// <summary>
        /// Counter of selected contours, handled exactly as in TMyActionSelectObjectsOnMap: plus
        /// one per new pick, minus one per repeated pick.
        /// </summary>
        int GCountHOBJs;
        /// <summary>
        /// Selection context created in Setup, drawn by SelectObject and Paint, and deleted in
        /// Close.
        /// </summary>
        int GSelect;
        /// <summary>
        /// Keys of the picked contours in pick order. The execute handler turns each of them into a
        /// contour.
        /// </summary>
        private System.Collections.Generic.List<int> ListHOBJ = new System.Collections.Generic.List<int>();
        //---------
        public TMyActionSelectContoursOnMap(PanTask task, int ident)
            : base(task, ident)
        {
            // Needs a MyTask instance; any other task type makes the cast throw.
            myTask = (MyTask)task;
        }
        //-------
        ~TMyActionSelectContoursOnMap()//Destructor
        {
            this.Dispose(false);
        }
        //------
        public override int SelectObject(int aObj)
        {
            // A zero handle leaves the selection as it is and returns 1.
            if (aObj == 0)
                return 1;
            //только на главной карте
            if (MapAccess.mapGetObjectSiteIdent(HMap, aObj) != HMap)
            {
                // Contours from a site other than HMap are refused.
                System.Windows.Forms.MessageBox.Show("Выделяйте контура только на основной карте");
                return 1;
            }
            switch (AppComHelper.MSF.GetVP)
            {
                // Only the tp mode limits picks to layer "ЗДАНИЯ, СООРУЖЕНИЯ". The kp1 and kp1_2
                // modes, which the execute handler also serves, accept any layer of the main map.
                case AppComHelper.VP.VP_tp:
                    //только "ЗДАНИЯ, СООРУЖЕНИЯ"
                    if (!SearchObjectInSegment(aObj, "ЗДАНИЯ, СООРУЖЕНИЯ", null))
                    {
                        System.Windows.Forms.MessageBox.Show("Выделяйте контура слоя \"ЗДАНИЯ, СООРУЖЕНИЯ\"");
                        return 1;
                    }
                    break;
            }
            //проверим нет ли его в списке и что он только один
            Boolean isfind = false;
            // Walks the context only when it is not empty and sets isfind if any selected object
            // has the same key as aObj.
            if (MapAccess.mapSeekSelectObjectCount(HMap, GSelect) > 0)
            {
                int hobj_temp = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                try
                {
                    for (SEEKTYPE type = SEEKTYPE.FIRST;
                        (MapAccess.mapSeekSelectObject(HMap, hobj_temp, GSelect, type)) > 0;
                        type = SEEKTYPE.NEXT)
                    {
                        if (MapAccess.mapObjectKey(aObj) == MapAccess.mapObjectKey(hobj_temp))
                        {
                            isfind = true;
                        }
                    }
                }
                finally
                {
                    MapAccess.mapFreeObject(hobj_temp);
                }
            }

            // Toggle: a new contour is added to the list and the sample, and a repeated one is
            // removed from both.
            if (!isfind)
            {
                GCountHOBJs++;
                Comment();
                ListHOBJ.Add(MapAccess.mapObjectKey(aObj));
                MapAccess.mapSelectSample(GSelect, MapAccess.netGetListName(HMap, 1), MapAccess.mapObjectKey(aObj));
            }
            else
            {
                GCountHOBJs--;
                Comment();
                ListHOBJ.Remove(MapAccess.mapObjectKey(aObj));
                //-----перерисуем все выделенные объекты
                MapAccess.mapUnselectSample(GSelect, MapAccess.netGetListName(HMap, 1), MapAccess.mapObjectKey(aObj));

            }
            // Redraws the whole selection in blue after every change.
            AppComHelper.DOUBLEPOINT m_current_point = myTask.MapWindow.GetMapWindowPoint();
            MapAccess.mapViewSelect(HMap, myTask.MapWindow.GetHandle(), ref m_current_point, GSelect,
                                            myTask.RGB(0, 0, 255), PPLACE.PLANE);
            return 1;
        }
        //------
        public override void Comment()
        {
            // Prompt number is the count plus one, so after three picks it asks for object 4.
            myTask.MapWindow.SetMessage("Выделите объект " + (GCountHOBJs + 1));
        }
        //------
        public override int Paint(HDC dc, int erase, ref RECT rect)
        {
            //-----перерисуем все выделенные объекты
            AppComHelper.DOUBLEPOINT m_current_point = myTask.MapWindow.GetMapWindowPoint();
            // Repaints the blue selection so it stays visible after the window redraws.
            MapAccess.mapViewSelect(HMap, myTask.MapWindow.GetHandle(), ref m_current_point, GSelect,
                                            myTask.RGB(0, 0, 255), PPLACE.PLANE);
            return 1;
        }
        //------
        public override void Setup()
        {
            // Fresh context over the main map for each Setup. The key list is reset below to match
            // it.
            GSelect = MapAccess.mapCreateSiteSelectContext(HMap, HMap);
            //обнулим список
            MapAccess.mapClearSample(GSelect);
            //выбираем все в sample
            MapAccess.mapSelectObject(GSelect, -1, 0);
            ListHOBJ = new System.Collections.Generic.List<int>();
        }
        //------
        public void Close()
        {
            // Deletes the context and ends the action. Both menu handlers reach this.
            MapAccess.mapDeleteSelectContext(GSelect);
            Quit();
        }
        //------
        public override int RightDown(uint modKeys, ref Point point)
        {
            // Builds the Execute/Cancel menu at the cursor on each right-click.
            ContextMenuStrip contextMenuStrip1 = new ContextMenuStrip();
            ToolStripMenuItem menuItem_Execute = new ToolStripMenuItem("Выполнить операцию");
            menuItem_Execute.Click += new EventHandler(ExecuteMenuItem_Click);
            ToolStripMenuItem menuItem_Cancel = new ToolStripMenuItem("Отменить");
            menuItem_Cancel.Click += new EventHandler(CancelMenuItem_Click);
            //----
            contextMenuStrip1.Items.Add(menuItem_Execute);
            contextMenuStrip1.Items.Add(new ToolStripSeparator());
            contextMenuStrip1.Items.Add(menuItem_Cancel);
            contextMenuStrip1.Show(Cursor.Position);
            return 1;
        }
        //------
        private void ExecuteMenuItem_Click(object sender, EventArgs e)
        {
            //добавить в многоконтурный выбранные обьекты
            AppComHelper.VP vp = AppComHelper.MSF.GetVP;
            // hFrame is created before the try, so the finally block frees it on every exit. The
            // finally block also clears the task's ObjectGUID and SubObjectGUID and calls
            // StartAction and Close, so each early return below still ends the action.
            int hFrame = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
            try
            {
                // Without a target object GUID nothing is written to the map or the model.
                if (myTask.ObjectGUID == Guid.Empty)
                {
                    //ситуация не дожна возникать
                    return;
                }
                int ObjID = 0;
                int layerKod = 0;
                // The mode chooses the owner ID and the semantic code written to each map object:
                // tp uses TechPlan.ID with 34008, kp1 uses Ground.ID with 34009, and kp1_2 uses
                // Zones.ID with 34301. No other mode sets them.
                switch (vp)
                {
                    case AppComHelper.VP.VP_tp:
                        ObjID = AppComHelper.MSF.TechPlan.ID;
                        layerKod = 34008;
                        break;
                    case AppComHelper.VP.VP_kp1:
                        ObjID = AppComHelper.MSF.Ground.ID;
                        layerKod = 34009;
                        break;
                    case AppComHelper.VP.VP_kp1_2:
                        ObjID = AppComHelper.MSF.Zones.ID;
                        layerKod = 34301;
                        break;
                }
                // ObjID stays 0 for any mode not listed, or when the chosen owner's ID is 0, and
                // the handler then exits through finally.
                if (ObjID == 0)
                {
                    return;
                }
                System.Collections.Generic.List<MainDll.general.ClassContour> listContours = new System.Collections.Generic.List<MainDll.general.ClassContour>();
                foreach (int h in ListHOBJ)
                {
                    // For each key found on the main map, MPLF.CreateContour builds a contour from
                    // the object. The crxo output is not read.
                    if (MapAccess.mapSeekSiteObject(HMap, HMap, hFrame, h) != 0)
                    {
                        int crxo = 0;
                        MainDll.general.ClassContour cont = MPLF.CreateContour(hFrame, out crxo);
                        // Semantics are written only when a contour was built: the owner ID under
                        // layerKod, the object GUID under 34005, and the sub-object GUID under
                        // 34006 or a cleared 34006 when there is none. mapCommitObject then stores
                        // these changes on the map object.
                        if (cont != null)
                        {
                            MapAccess.mapSemanticUpdate(hFrame, layerKod, ObjID.ToString(), 18);
                            MapAccess.mapSemanticUpdate(hFrame, 34005, myTask.ObjectGUID.ToString(), 256);
                            if (myTask.SubObjectGUID != Guid.Empty)
                            {
                                MapAccess.mapSemanticUpdate(hFrame, 34006, myTask.SubObjectGUID.ToString(), 256);
                            }
                            else
                            {
                                MapAccess.mapSemanticCleare(hFrame, 34006);
                            }
                            //--
                            MapAccess.mapCommitObject(hFrame);
                            // Only contours whose map objects were updated are collected.
                            listContours.Add(cont);
                        }
                    }
                }//foreach
                // If no contour was built, the model is not touched.
                if (listContours.Count == 0)
                {
                    return;
                }
                //--------
                switch (vp)
                {
                    // kp1: contours go to the parcel found by ObjectGUID, or to its sub-part when
                    // SubObjectGUID is set. A missing parcel or sub-part ends the handler, while
                    // the semantics committed above stay on the map objects.
                    case AppComHelper.VP.VP_kp1:
                        MainDll.MP.ClassParcel cp = AppComHelper.MSF.Ground.GetParcelByGuid(myTask.ObjectGUID);
                        if (cp == null)
                        {
                            return;
                        }
                        if (myTask.SubObjectGUID == Guid.Empty)
                        {
                            foreach (MainDll.general.ClassContour cont in listContours)
                            {
                                // A contour whose GUID is already in the border is not added
                                // again.
                                if (cp.Border.GetContourByGuid(cont.GUID) == null)
                                {
                                    cp.Border.Contours.Add(cont);
                                }
                            }
                        }
                        else //ищем еще подчастть - это делаем только для ситуации позже
                        {
                            MainDll.MP.ClassSubParcel subcp = cp.GetSubByGuid(myTask.SubObjectGUID);
                            if (subcp == null)
                            {
                                return;
                            }
                            foreach (MainDll.general.ClassContour cont in listContours)
                            {
                                if (subcp.Border.GetContourByGuid(cont.GUID) == null)
                                {
                                    subcp.Border.Contours.Add(cont);
                                }
                            }
                        }
                        break;
                    case AppComHelper.VP.VP_tp:
                        // tp: the object found by ObjectGUID is expected to be the class that
                        // matches TechPlan.Type. If it is another class, or the type is not
                        // listed, nothing is added.
                        object op = AppComHelper.MSF.TechPlan.GetObjectByGuid(myTask.ObjectGUID);
                        if (op == null)
                        {
                            return;
                        }
                        switch (AppComHelper.MSF.TechPlan.Type)
                        {
                            case AppComHelper.ObjType.OT_build:
                                if (op is MainDll.TP.ClassBuilding)
                                {
                                    MainDll.TP.ClassBuilding building = op as MainDll.TP.ClassBuilding;
                                    // For buildings and constructions, a set SubObjectGUID sends
                                    // the contours to that sub-property's border instead of the
                                    // main border.
                                    if (myTask.SubObjectGUID == Guid.Empty)
                                    {
                                        foreach (MainDll.general.ClassContour cont in listContours)
                                        {
                                            if (building.Border.GetContourByGuid(cont.GUID) == null)
                                            {
                                                building.Border.Contours.Add(cont);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        MainDll.TP.ClassSubProperty subbuilding = building.GetSubByGuid(myTask.SubObjectGUID);
                                        if (subbuilding == null)
                                        {
                                            return;
                                        }
                                        foreach (MainDll.general.ClassContour cont in listContours)
                                        {
                                            if (subbuilding.Border.GetContourByGuid(cont.GUID) == null)
                                            {
                                                subbuilding.Border.Contours.Add(cont);
                                            }
                                        }
                                    }
                                    
                                }
                                break;
                            case AppComHelper.ObjType.OT_construction:
                                if (op is MainDll.TP.ClassConstruction)
                                {
                                    MainDll.TP.ClassConstruction construction = op as MainDll.TP.ClassConstruction;
                                    if (myTask.SubObjectGUID == Guid.Empty)
                                    {
                                        foreach (MainDll.general.ClassContour cont in listContours)
                                        {
                                            if (construction.Border.GetContourByGuid(cont.GUID) == null)
                                            {
                                                construction.Border.Contours.Add(cont);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Same sub-property lookup as for buildings. A missing
                                        // sub-property ends the handler.
                                        MainDll.TP.ClassSubProperty subbuilding = construction.GetSubByGuid(myTask.SubObjectGUID);
                                        if (subbuilding == null)
                                        {
                                            return;
                                        }
                                        foreach (MainDll.general.ClassContour cont in listContours)
                                        {
                                            if (subbuilding.Border.GetContourByGuid(cont.GUID) == null)
                                            {
                                                subbuilding.Border.Contours.Add(cont);
                                            }
                                        }
                                    }
                                }
                                break;
                            // For the uncompleted type, SubObjectGUID is not consulted, and every
                            // contour goes to the object's own border.
                            case AppComHelper.ObjType.OT_uncompleted:
                                if (op is MainDll.TP.ClassUncompleted)
                                {
                                    MainDll.TP.ClassUncompleted uncompleted = op as MainDll.TP.ClassUncompleted;
                                    foreach (MainDll.general.ClassContour cont in listContours)
                                    {
                                        if (uncompleted.Border.GetContourByGuid(cont.GUID) == null)
                                        {
                                            uncompleted.Border.Contours.Add(cont);
                                        }
                                    }
                                }
                                break;
                        }
                        break;
                    // kp1_2: contours are added to the border of AppComHelper.MSF.Zone, while the
                    // ID written into the semantics came from AppComHelper.MSF.Zones.
                    case AppComHelper.VP.VP_kp1_2:
                        foreach (MainDll.general.ClassContour cont in listContours)
                        {
                            if (AppComHelper.MSF.Zone.Border.GetContourByGuid(cont.GUID) == null)
                            {
                                AppComHelper.MSF.Zone.Border.Contours.Add(cont);
                            }
                        }
                        break;
                }
            }
            finally
            {
                // Clearing both GUIDs on every exit means the next execution of this action needs
                // the task to set a target again.
                myTask.ObjectGUID = Guid.Empty;
                myTask.SubObjectGUID = Guid.Empty;
                MapAccess.mapFreeObject(hFrame);
                //обновить Tmp copy
                //----------             
                myTask.StartAction();
                Close();
            }
        }
        //------
        private void CancelMenuItem_Click(object sender, EventArgs e)
        {
            // Restarts and closes without changing the map or model. ObjectGUID and SubObjectGUID
            // are left as they are, unlike in the execute handler.
            myTask.StartAction();
            Close();
        }
        //------
    }//class




    /// <summary>
    /// Выделение объекта для технического плана
    /// </summary>
    public class TMyActionSelectTP_B : TMyActionSelect
    {
        /// <summary>
        /// The constructor does not assign myTask, so SelectObject uses the value the base class
        /// holds.
        /// </summary>
        public TMyActionSelectTP_B(PanTask task, int ident)
            : base(task, ident) { }
        ~TMyActionSelectTP_B()//Destructor
        {
            this.Dispose(false);
        }
        //------
        public override int SelectObject(int aObj)
        {
            // TechPlan is cleared first, so the later null test reflects only what CheckObjectTP
            // sets for this click, and an empty click also leaves it null.
            AppComHelper.MSF.TechPlan = null;

            if (aObj == 0)
            {
                // Returns 0 for an empty click, after TechPlan has already been cleared.
                return 0;
            }
            // Resets the form's tab index to the first tab before the form can open.
            myTask.FormTabControlIndex = 0;
            //---------
            //выбирать разрешено все в слое "ЗДАНИЯ, СООРУЖЕНИЯ"
            if (SearchObjectInSegment(aObj, "ЗДАНИЯ, СООРУЖЕНИЯ", null))
            {
                // SetObject runs before CheckObjectTP. The form opens only if CheckObjectTP leaves
                // TechPlan non-null, and its result is converted with Convert.ToInt32 into this
                // method's return value.
                myTask.SetObject(aObj);
                myTask.CheckObjectTP(aObj);
                if (AppComHelper.MSF.TechPlan != null)
                {
                    return (System.Convert.ToInt32(myTask.CallFrmTechPlan()));
                }
            }
            else
            {
                // Any object outside the layer gets a message and a return of 0.
                System.Windows.Forms.MessageBox.Show("Выберите объект слоя \"ЗДАНИЯ, СООРУЖЕНИЯ\"");
            }
            return 0;
        }

    }

    /// <summary>
    /// Выделение объекта для технического плана
    /// </summary>
    public class TMyActionSelectTP_C : TMyActionSelect
    {
        public TMyActionSelectTP_C(PanTask task, int ident)
            : base(task, ident) { }
        ~TMyActionSelectTP_C()//Destructor
        {
            this.Dispose(false);
        }
        //------
        public override int SelectObject(int aObj)
        {
            // Same flow as TMyActionSelectTP_B, but the filter passes no layer name and a list of
            // five group codes instead.
            AppComHelper.MSF.TechPlan = null;

            if (aObj == 0)
            {
                return 0;
            }
            myTask.FormTabControlIndex = 0;
            //---------
            //выбирать разрешено только в слое "ЗДАНИЯ, СООРУЖЕНИЯ" и в группах "Сооружения" и "Сооружения каркасно-обшивные"
            if (SearchObjectInSegment(aObj, null, new int[] { 20001001,  
                                                                20001002, 
                                                                20001003, 
                                                                20001004,
                                                                20001005}))
            {
                // Reached only when SearchObjectInSegment accepts the object for one of the five
                // codes above. The form opens only if CheckObjectTP produced a TechPlan.
                myTask.SetObject(aObj);
                myTask.CheckObjectTP(aObj);
                if (AppComHelper.MSF.TechPlan != null)
                {
                    return (System.Convert.ToInt32(myTask.CallFrmTechPlan()));
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Выберите объект \"СООРУЖЕНИЕ\" слоя \"ЗДАНИЯ,СООРУЖЕНИЯ\"");
            }
            return 0;
        }
    }//class

    /// <summary>
    /// Выделение объекта для технического плана
    /// </summary>
    public class TMyActionSelectTP_U : TMyActionSelect
    {
        public TMyActionSelectTP_U(PanTask task, int ident)
            : base(task, ident) { }
        ~TMyActionSelectTP_U()//Destructor
        {
            this.Dispose(false);
        }
        //------
        public override int SelectObject(int aObj)
        {
            // Same flow as the other two tech-plan classes, but with a single group code,
            // 20002001.
            AppComHelper.MSF.TechPlan = null;

            if (aObj == 0)
            {
                return 0;
            }
            myTask.FormTabControlIndex = 0;
            //---------
            //выбирать разрешено только в слое "ЗДАНИЯ, СООРУЖЕНИЯ" и в группа "Незавершенные строения"
            if (SearchObjectInSegment(aObj, null, new int[] { 20002001 }))
            {
                // The form opens only if CheckObjectTP left TechPlan non-null; otherwise the
                // method returns 0.
                myTask.SetObject(aObj);
                myTask.CheckObjectTP(aObj);
                if (AppComHelper.MSF.TechPlan != null)
                {
                    return (System.Convert.ToInt32(myTask.CallFrmTechPlan()));
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Выберите объект \"НЕЗАВЕРШЕННОЕ_СТР\" слоя \"ЗДАНИЯ,СООРУЖЕНИЯ\"");
            }
            return 0;
        }
    }//class

    /// <summary>
    /// Выделение объекта для МегаПлана
    /// </summary>
    public class TMyActionSelectMP : TMyActionSelect
    {
        public TMyActionSelectMP(PanTask task, int ident)
            : base(task, ident) { }
        ~TMyActionSelectMP()//Destructor
        {
            this.Dispose(false);
        }
        //------
        public override int SelectObject(int aObj)
        {
            // Ground is cleared first, so a failed check or an empty click leaves no earlier
            // selection behind.
            AppComHelper.MSF.Ground = null;

            if (aObj == 0)
            {
                return 0;
            }
            try
            {
                myTask.FormTabControlIndex = 0;
                // The layer decides the object type and is tested in order: "УЧАСТОК" gives a
                // parcel, then "ЧАСТИ_УЧАСТКА" gives a sub-parcel. Any other layer gets a message
                // and a return of 0.
                AppComHelper.ObjType type = AppComHelper.ObjType.OT_non;
                if (SearchObjectInSegment(aObj, "УЧАСТОК", null))
                {
                    type = AppComHelper.ObjType.OT_parcel;
                }
                else if (SearchObjectInSegment(aObj, "ЧАСТИ_УЧАСТКА", null))
                {
                    type = AppComHelper.ObjType.OT_subparcel;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Выберите объект слоя \"УЧАСТОК\" или \"ЧАСТИ_УЧАСТКА\"");
                    return 0;
                }
                //---
                myTask.SetObject(aObj);
                // CheckObjectMP receives the type chosen above. The form opens only if it leaves
                // Ground non-null.
                myTask.CheckObjectMP(aObj, type);
                if (AppComHelper.MSF.Ground != null)
                {
                    return (System.Convert.ToInt32(myTask.CallFrmMegPlan()));
                }
            }
            catch (Exception err)
            {
                // Any exception from the checks or the form is logged through WriteError with
                // false, and the method returns 0.
                AppComHelper.MSF.WriteError("SelectObject TMyActionSelectMP", err, false);
            }
            return 0;
        }

    }//class

    /// <summary>
    /// Выделение объекта для КартПлана
    /// </summary>
    public class TMyActionSelectZONES : TMyActionSelect
    {
        public TMyActionSelectZONES(PanTask task, int ident)
            : base(task, ident) { }
        ~TMyActionSelectZONES()//Destructor
        {
            this.Dispose(false);
        }
        //------
        public override int SelectObject(int aObj)
        {
            // Zones is cleared first and is then assigned directly from CheckObjectKP's return
            // value, unlike the tech-plan and MP classes, which test what their Check call leaves
            // in MSF.
            AppComHelper.MSF.Zones = null;

            if (aObj == 0)
            {
                return 0;
            }
            try
            {
                //если выделен MSM объект то в нем должен быть распознан KP объект
                if (aObj != 0)
                {
                    myTask.FormTabControlIndex = 0;
                    //------------
                    if (!SearchObjectInSegment(aObj, "ЗОНЫ", null))
                    {
                        System.Windows.Forms.MessageBox.Show("Выберите объект слоя \"ЗОНЫ\"");
                        return 0;
                    }
                    //----------
                    myTask.SetObject(aObj);
                    // The form opens only when CheckObjectKP returns a non-null value, and it is
                    // called with true.
                    AppComHelper.MSF.Zones = myTask.CheckObjectKP(aObj);
                }
                if (AppComHelper.MSF.Zones != null)
                {
                    return (System.Convert.ToInt32(myTask.CallFrmKartaPlan(true)));
                }
            }
            catch (Exception err)
            {
                // Exceptions are logged and the method returns 0.
                AppComHelper.MSF.WriteError("SelectObject TMyActionSelectKP", err, false);
            }
            return 0;
        }

    }//class



    /// <summary>
    /// Выделение для объединения объектов в многоконтурный
    /// </summary>
    public class TMyActionSelectContoursMerge : TMyActionSelect
    {
        /// <summary>
        /// Count of picked objects, shown plus one in the prompt.
        /// </summary>
        int GCountHOBJs;
        /// <summary>
        /// Selection context created in Setup and deleted in Close.
        /// </summary>
        int GSelect;
        /// <summary>
        /// Keys of the picked objects in pick order. Merge and MergeMenuItem_Click read them by
        /// index.
        /// </summary>
        private System.Collections.Generic.List<int> ListHOBJ = new System.Collections.Generic.List<int>();
        //---------
        public TMyActionSelectContoursMerge(PanTask task, int ident)
            : base(task, ident)
        {
            myTask = (MyTask)task;
        }
        //-------
        ~TMyActionSelectContoursMerge()//Destructor
        {
            this.Dispose(false);
        }
        //------
        public override int SelectObject(int aObj)
        {
            // Unlike the other multi-pick classes, there is no layer filter: any object on the
            // main map can be picked.
            if (aObj == 0)
                return 1;
            //только на главной карте
            if (MapAccess.mapGetObjectSiteIdent(HMap, aObj) != HMap)
            {
                System.Windows.Forms.MessageBox.Show("Выделяйте объекты только на основной карте");
                return 1;
            }
            //проверим нет ли его в списке и что он только один
            Boolean isfind = false;
            if (MapAccess.mapSeekSelectObjectCount(HMap, GSelect) > 0)
            {
                int hobj_temp = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                try
                {
                    for (SEEKTYPE type = SEEKTYPE.FIRST;
                        (MapAccess.mapSeekSelectObject(HMap, hobj_temp, GSelect, type)) > 0;
                        type = SEEKTYPE.NEXT)
                    {
                        if (MapAccess.mapObjectKey(aObj) == MapAccess.mapObjectKey(hobj_temp))
                        {
                            isfind = true;
                        }
                    }
                }
                finally
                {
                    MapAccess.mapFreeObject(hobj_temp);
                }
            }

            if (!isfind)
            {
                GCountHOBJs++;
                Comment();
                ListHOBJ.Add(MapAccess.mapObjectKey(aObj));
                MapAccess.mapSelectSample(GSelect, MapAccess.netGetListName(HMap, 1), MapAccess.mapObjectKey(aObj));
            }
            else
            {
                GCountHOBJs--;
                Comment();
                ListHOBJ.Remove(MapAccess.mapObjectKey(aObj));
                //-----перерисуем все выделенные объекты
                MapAccess.mapUnselectSample(GSelect, MapAccess.netGetListName(HMap, 1), MapAccess.mapObjectKey(aObj));

            }
            AppComHelper.DOUBLEPOINT m_current_point = myTask.MapWindow.GetMapWindowPoint();
            MapAccess.mapViewSelect(HMap, myTask.MapWindow.GetHandle(), ref m_current_point, GSelect,
                                            myTask.RGB(0, 0, 255), PPLACE.PLANE);
            return 1;
        }
        //------
        public override void Comment()
        {
            // Prompt uses the count plus one, for example "Выберете контур 1" before the first
            // pick.
            myTask.MapWindow.SetMessage("Выберете контур " + (GCountHOBJs + 1));
        }
        //------
        public override int Paint(HDC dc, int erase, ref RECT rect)
        {
            //-----перерисуем все выделенные объекты
            AppComHelper.DOUBLEPOINT m_current_point = myTask.MapWindow.GetMapWindowPoint();
            MapAccess.mapViewSelect(HMap, myTask.MapWindow.GetHandle(), ref m_current_point, GSelect,
                                            myTask.RGB(0, 0, 255), PPLACE.PLANE);
            return 1;
        }
        //------
        public override void Setup()
        {
            // Creates the context over the main map. The key list is not reset here.
            GSelect = MapAccess.mapCreateSiteSelectContext(HMap, HMap);
            //обнулим список
            MapAccess.mapClearSample(GSelect);
            //выбираем все в sample
            MapAccess.mapSelectObject(GSelect, -1, 0);
        }
        //------
        public void Close()
        {
            // Deletes the context and ends the action. Both merge paths reach this when they
            // succeed.
            MapAccess.mapDeleteSelectContext(GSelect);
            Quit();
        }
        //------
        public override int RightDown(uint modKeys, ref Point point)
        {
            // Four entries: merge into a multi-contour object, merge into a multi-contour part,
            // merge into one "Общий" object, and cancel.
            ContextMenuStrip contextMenuStrip1 = new ContextMenuStrip();
            ToolStripMenuItem menuItem_MergeObj = new ToolStripMenuItem("Объединить в многоконтурный объект");
            menuItem_MergeObj.Click += new EventHandler(MergeObjMenuItem_Click);
            ToolStripMenuItem menuItem_MergeSub = new ToolStripMenuItem("Объединить в многоконтурную часть");
            menuItem_MergeSub.Click += new EventHandler(MergeSubMenuItem_Click);
            ToolStripMenuItem menuItem_Merge = new ToolStripMenuItem("Объединить в \"Общий\" объект");
            menuItem_Merge.Click += new EventHandler(MergeMenuItem_Click);
            ToolStripMenuItem menuItem_Cancel = new ToolStripMenuItem("Отменить");
            menuItem_Cancel.Click += new EventHandler(CancelMenuItem_Click);
            //----
            contextMenuStrip1.Items.Add(menuItem_MergeObj);
            contextMenuStrip1.Items.Add(menuItem_MergeSub);
            contextMenuStrip1.Items.Add(new ToolStripSeparator());
            contextMenuStrip1.Items.Add(menuItem_Merge);
            contextMenuStrip1.Items.Add(new ToolStripSeparator());
            contextMenuStrip1.Items.Add(menuItem_Cancel);
            contextMenuStrip1.Show(Cursor.Position);
            return 1;
        }
        //------
        private void MergeObjMenuItem_Click(object sender, EventArgs e)
        {
            // true writes the shared GUID in the object position of SetSemantic.
            Merge(true);
        }
        //------
        private void MergeSubMenuItem_Click(object sender, EventArgs e)
        {
            // false writes the shared GUID in the sub-part position instead.
            Merge(false);
        }
        //------
        private void Merge(Boolean isObj)
        {
            try
            {
                // One GUID shared by all picked objects ties them into one group.
                Guid newGUID = Guid.NewGuid();
                //----
                if (ListHOBJ.Count > 1)
                {
                    // Runs only with two or more keys. With fewer, nothing is written and the
                    // action just closes.
                    for (int i = 0; i < ListHOBJ.Count; i++)
                    {
                        int h_cr_template = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                        try
                        {
                            if (MapAccess.mapSeekSiteObject(HMap, HMap, h_cr_template, ListHOBJ[i]) != 0)
                            {
                                if (isObj)
                                {
                                    // The last argument is i + 1, so three picked objects receive
                                    // 1, 2 and 3 in pick order.
                                    MPLF.SetSemantic(h_cr_template, AppComHelper.ObjType.OT_non, 0, newGUID, Guid.Empty, Guid.Empty, i + 1);
                                }
                                else
                                {
                                    MPLF.SetSemantic(h_cr_template, AppComHelper.ObjType.OT_non, 0, Guid.Empty, newGUID, Guid.Empty, i + 1);
                                }
                            }
                        }
                        finally
                        {
                            MapAccess.mapFreeObject(h_cr_template);
                        }
                    }
                }
                Close();
            }
            catch (Exception err)
            {
                AppComHelper.MSF.WriteError("Merge", err, false);
            }

        }
        //------
        private void MergeMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // excode is taken from the first object found and is later used to register the
                // merged object.
                int excode = 0;
                Boolean need_del = false;
                //----
                OBJLOCAL TYPELOCAL = OBJLOCAL.ALL;
                //---
                if (ListHOBJ.Count > 1)
                {
                    // Collects the outlines of all picked objects. Each object's multi-contour
                    // from MPLF.CreateMultiContour is merged into this border.
                    MainDll.general.ClassBorder border_backgroundUp = new MainDll.general.ClassBorder();
                    for (int i = 0; i < ListHOBJ.Count; i++)
                    {
                        int h_cr_template = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                        try
                        {
                            if (MapAccess.mapSeekSiteObject(HMap, HMap, h_cr_template, ListHOBJ[i]) != 0)
                            {
                                if (excode == 0)
                                {
                                    // excode stays 0 until an object is found, so only the first
                                    // found object's code is kept.
                                    excode = MapAccess.mapObjectExcode(h_cr_template);
                                }
                                if (TYPELOCAL == OBJLOCAL.ALL)
                                {
                                    TYPELOCAL = MapAccess.mapObjectLocal(h_cr_template);
                                }
                                border_backgroundUp.Merge(MPLF.CreateMultiContour(h_cr_template, false));
                            }
                        }
                        finally
                        {
                            MapAccess.mapFreeObject(h_cr_template);
                        }
                    }

                    // The user chooses whether the source objects are deleted. Deletion happens
                    // before the merged object is created, and the outlines are already held in
                    // border_backgroundUp.
                    if (System.Windows.Forms.MessageBox.Show("Удалить обработанные объекты?", "Внимание!!!",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        need_del = true;
                    }

                    if (need_del)
                    {
                        int hobj_del = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                        try
                        {
                            // Each key is looked up again and the object deleted. Keys that no
                            // longer resolve are skipped.
                            for (int i = 0; i < ListHOBJ.Count; i++)
                            {
                                if (MapAccess.mapSeekSiteObject(HMap, HMap, hobj_del, ListHOBJ[i]) != 0)
                                {
                                    MapAccess.mapDeleteObject(hobj_del);
                                }
                            }
                        }
                        finally
                        {
                            MapAccess.mapFreeObject(hobj_del);
                        }
                    }

                    // The merged object is built only when the collected border holds outlines.
                    if (!border_backgroundUp.Empty)
                    {
                        int h_backgroundUp = MapAccess.mapCreateObject(HMap, 1, KIND.IDFLOAT2, 0);
                        try
                        {
                            int Subject = 0;
                            //----цикл по многоконтурному контуру
                            for (int q = 0; q < border_backgroundUp.PolyCount; q++)
                            {
                                // Points of polygon q go into subject Subject, starting at 0.
                                for (int r = 0; r < border_backgroundUp.Polys[q].PointCount; r++)
                                {
                                    MapAccess.mapAppendPointPlane(h_backgroundUp,
                                        border_backgroundUp.Polys[q].Points[r].Coord, Subject);
                                }
                                //---следующая подобласть только если есть куда двигаться
                                if (q < border_backgroundUp.PolyCount - 1)
                                {
                                    // A new subject is created only between polygons, so n
                                    // polygons give subjects 0 to n-1. For example, three polygons
                                    // call mapCreateSubject twice and use subjects 0, 1 and 2.
                                    MapAccess.mapCreateSubject(h_backgroundUp);
                                    Subject = Subject + 1;
                                }
                            }

                            // Registered as an area object with the first object's excode, then
                            // committed to the map.
                            MapAccess.mapRegisterObject(h_backgroundUp, excode,
                                                        OBJLOCAL.SQUARE);
                            MapAccess.mapCommitObject(h_backgroundUp);
                        }
                        finally
                        {
                            MapAccess.mapFreeObject(h_backgroundUp);
                        }
                    }
                }
                // Closes after merging, or directly when fewer than two objects were picked.
                Close();
            }
            catch (Exception err)
            {
                AppComHelper.MSF.WriteError("Merge", err, false);
            }

        }
        //------
        private void CancelMenuItem_Click(object sender, EventArgs e)
        {
            // Only closes; unlike the cancel handlers of the other two selection classes, it does
            // not call StartAction.
            Close();
        }
        //------
    }//class
}
