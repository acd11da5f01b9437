/*
 * Connects the application's cadastral objects (grounds, parcels, cadastral parcels, zones,
 * technical plans) with the vector map behind hMap, through the MapAccess and MPLF calls. Reading
 * methods search the map by semantic codes, turn the matching objects into ClassBorder and
 * ClassContour data, and often write identifiers back onto those objects. Writing methods look
 * objects up by the same codes and then update them, delete duplicates, or create new ones. The
 * Create* methods build a temporary site file under MSF.TempPath and pass it to myTask through
 * SetDraftsSetting; the Create*Picture methods reopen such a saved site and paint it to image
 * files. Select contexts and object handles are released in finally blocks, and each
 * MPLF.CloseSiteForMap is paired with an MPLF.OpenSiteForMap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using AppComHelper;
using MainDll;
using MainDll.MP;
using MainDll.TP;
using MainDll.KP;
using MainDll.general;

namespace IxroTor
{
  /// <summary>
  /// Класс для описания стандартных функций в РП для взаимодействия с Панорамой, описанных в IxroTor
  /// </summary>
  public class PanAppComHelper : AppComHelper.IAppComHelper
  {
    #region Свойства и методы графической библиотеки карты
    /// <summary>
    /// Engine received by the constructor. Most Create* and Create*Picture methods check its
    /// X509Cert before building or painting a site, and return false or null when it is null.
    /// </summary>
    private MainDll.general.ClassEngine enginer;
    /// <summary>
    /// Task that owns the map window. Tab indexes, selection modes, draft results and panel
    /// switching all go through it.
    /// </summary>
    private MyTask myTask;
    /// <summary>
    /// Handle of the main map, read once from myTask.MapWindow in the constructor. It is passed as
    /// both map and site to the site-scoped calls. An object whose site ident differs from it is
    /// treated as belonging to another site and is skipped or reported.
    /// </summary>
    private int hMap;

    /// <summary>
    /// With a null or Empty engine the constructor returns at once, leaving enginer, myTask and
    /// hMap at their defaults (null, null and 0), so callers must supply a usable engine before
    /// calling anything else. Init runs on the engine before the map handle is read from the task's
    /// window.
    /// </summary>
    public PanAppComHelper(MyTask task, MainDll.general.ClassEngine enginer)
    {
      if (enginer == null || enginer.Empty)
      {
        return;
      }
      this.enginer = enginer;
      this.enginer.Init();
      this.myTask = task;
      this.hMap = myTask.MapWindow.HMap;
    }

    /// <summary>
    /// Подключение к карте
    /// </summary>
    public MainDll.general.ClassEngine Enginer
    {
      // Returns null when the constructor returned early because the engine was null or Empty.
      get
      {
        return this.enginer;
      }
    }

    /// <summary>
    /// Запуск выбранной функции
    /// </summary>
    /// <param name="index">Номер функции</param>
    public void StartAction(int index)
    {
      // The tab index is stored before StartAction is called, so the task already has it when the
      // action starts.
      myTask.FormTabControlIndex = index;
      myTask.StartAction();
    }

    /// <summary>
    /// Вставка контура в РП из карты
    /// </summary>
    /// <param name="id">Идентификатор объекта</param>
    /// <param name="type">Функция</param>
    /// <param name="index">Номер для зоны</param>
    /// <returns>Все контуры объекта с id</returns>
    public MainDll.general.ClassBorder GetMultiContour(int id, AppComHelper.ObjType type, int index)
    {
      // Starts empty and is returned unchanged when no object matches or when several match where
      // only one is allowed. From the result alone the caller cannot tell these cases apart; only
      // duplicates leave a log entry.
      ClassBorder border = new ClassBorder();

      // A fresh select context and a scratch object handle are created on every call. Both are
      // released in finally, so they are freed even when a search throws.
      int hContext = MapAccess.mapCreateSiteSelectContext(this.hMap, this.hMap);
      int h = MapAccess.mapCreateObject(this.hMap, 1, KIND.IDDOUBLE2, 0);
      try
      {
        // Picks the semantic code that carries id: 34100 by default, 34200 for Parcel, 34201 for
        // SubParcel, 34101 for ObjType value 12, and 34301 for Zone. SetMultiContour uses the same
        // table (plus 32900 for cadastral types), and GetHObjByID uses it without Zone, so all
        // three must change together.
        int excode = 34100;
        if (type == AppComHelper.ObjType.Parcel)
        {
          excode = 34200;
        }
        if (type == AppComHelper.ObjType.SubParcel)
        {
          excode = 34201;
        }
        if (type == (AppComHelper.ObjType)12)
        {
          excode = 34101;
        }
        if (type == AppComHelper.ObjType.Zone)
        {
          excode = 34301;
        }
        // A parcel or a part must match exactly one object, and that object's whole multi-contour
        // border becomes the result. With zero matches the empty border comes back without any
        // message.
        if (type == AppComHelper.ObjType.Parcel || type == AppComHelper.ObjType.SubParcel)
        {
          MapAccess.mapSelectSemanticAppend(hContext, SemHow.CMEQUAL, excode, id.ToString());
          int count = MapAccess.mapSeekSelectObjectCount(this.hMap, hContext);
          if (count == 1)
          {
            if (MapAccess.mapSeekSelectObject(this.hMap, h, hContext, SEEKTYPE.FIRST) > 0)
            {
              border = MPLF.CreateMultiContour(h, false);
            }
          }
          else if (count > 1)
          {
            AppComHelper.MSF.logWriter(string.Format("Ошибка объекта с ID = {0}: количество объектов на карте = {1}", id, count), true);
          }
        }
        else if (type == AppComHelper.ObjType.Zone && index > -1)
        {
          // A zone is found by its zone index in 34001 and its id in 34301, and the two conditions
          // are AND-linked. A single match gives exactly one contour, not the object's full
          // multi-contour. A Zone call with index -1 skips this branch and goes to the general
          // branch below.
          MapAccess.mapSelectSemanticAppend(hContext, SemHow.CMEQUAL, 34001, index.ToString());
          MapAccess.mapSelectSemanticAppend(hContext, SemHow.CMEQUAL, excode, id.ToString());
          MapAccess.mapSelectSemanticLink(hContext, SemHow.CMAND);
          int count = MapAccess.mapSeekSelectObjectCount(this.hMap, hContext);
          if (count == 1)
          {
            if (MapAccess.mapSeekSelectObject(this.hMap, h, hContext, SEEKTYPE.FIRST) > 0)
            {
              int contourIndex = 0;
              ClassContour classContour = MPLF.CreateContour(h, out contourIndex);
              border.Contours.Add(classContour);
            }
          }
          else if (count > 1)
          {
            // With several matches, the duplicates are highlighted in the map window with RGB(0,
            // 0, 255) before the error is logged, so the user can see which contours clash. The
            // border stays empty.
            DOUBLEPOINT mapWindowPoint = myTask.MapWindow.GetMapWindowPoint();
            MapAccess.mapViewSelect(this.hMap, myTask.MapWindow.GetHandle(), ref mapWindowPoint, hContext, this.RGB(0, 0, byte.MaxValue), PPLACE.PLANE);
            AppComHelper.MSF.logWriter(string.Format("Ошибка у объекта Зона (ZONES = {0}, OBJECT = {1}): может быть только 1 (один) контур.\nКонтуров на карте = {2}", id, index, count), true);
          }
        }
        else
        {
          // General branch, used for the building types, ObjType value 12, and Zone with index -1.
          // Every object that carries id under excode adds all of its contours, in seek order.
          MapAccess.mapSelectSemanticAppend(hContext, SemHow.CMEQUAL, excode, id.ToString());
          if (MapAccess.mapSeekSelectObjectCount(this.hMap, hContext) > 0)
          {
            // FIRST starts the scan and NEXT continues it. Switching after the first call is what
            // moves the search forward, and the loop ends when the library finds no further
            // object.
            SEEKTYPE seekType = SEEKTYPE.FIRST;
            while (MapAccess.mapSeekSelectObject(this.hMap, h, hContext, seekType) > 0)
            {
              seekType = SEEKTYPE.NEXT;
              // An object that yields no contours adds nothing, but the scan still goes on to the
              // next object.
              List<ClassContour> classContourList = MPLF.CreateListContour(h, false);
              if (classContourList.Count > 0)
              {
                border.Contours.AddRange(classContourList);
              }
            }
          }
        }
      }
      finally
      {
        MapAccess.mapFreeObject(h);
        MapAccess.mapDeleteSelectContext(hContext);
      }
      return border;
    }

    /// <summary>
    /// Получение контура из карты
    /// </summary>
    /// <param name="type">Функция</param>
    /// <param name="id">Идентификатор объекта</param>
    /// <param name="guid_obj">Идентификатор объекта</param>
    /// <param name="guid_sub">Идентификатор части</param>
    /// <returns>Контуры</returns>
    public MainDll.general.ClassBorder GetBorder(AppComHelper.ObjType type, string id, Guid guid_obj, Guid guid_sub)
    {
      // Holds contours that report a positive index, so they can be placed at that position once
      // the scan is over. Both branches share it. Because it is a Dictionary, two found objects
      // with the same index make Add throw ArgumentException; GetBorder has no catch, so that
      // exception reaches the caller after the handles are freed.
      Dictionary<int, ClassContour> dictionary = new Dictionary<int, ClassContour>();

      int hContext = MapAccess.mapCreateSiteSelectContext(this.hMap, this.hMap);
      // Unlike GetMultiContour, the scratch object is created with mapCreateSiteObject on the main
      // map, matching the site-scoped seek calls used below.
      int h = MapAccess.mapCreateSiteObject(this.hMap, this.hMap, KIND.IDDOUBLE2, 0);
      try
      {
        // The first call passes layer -1 with flag 0. Each branch then passes one layer number
        // with flag 1, and GetNumberLayer resolves that number by name. If the map has no layer
        // with that name, -1 is passed on with flag 1.
        MapAccess.mapSelectLayer(hContext, -1, 0);
        switch (type)
        {
          case AppComHelper.ObjType.OT_build:
          case AppComHelper.ObjType.OT_construction:
          case AppComHelper.ObjType.OT_uncompleted:
          case AppComHelper.ObjType.Parcel:
          case AppComHelper.ObjType.SubParcel:
          case (AppComHelper.ObjType)12:
            // Building types, ObjType value 12, parcels and parts: objects are searched on the
            // layer for their kind and linked back to the caller by writing id into excode.
            ClassBorder border1 = new ClassBorder();
            // excode is 34008 for the building types and ObjType value 12, and 34009 for parcels
            // and parts. GetSelectContours and SetBorder use the same codes for the same kinds.
            int excode = 0;
            switch (type)
            {
              case AppComHelper.ObjType.OT_build:
              case AppComHelper.ObjType.OT_construction:
              case AppComHelper.ObjType.OT_uncompleted:
              case (AppComHelper.ObjType)12:
                MapAccess.mapSelectLayer(hContext, this.GetNumberLayer(this.hMap, LAYERTYPE.OKS), 1);
                excode = 34008;
                break;
              case AppComHelper.ObjType.Parcel:
                MapAccess.mapSelectLayer(hContext, this.GetNumberLayer(this.hMap, LAYERTYPE.Parcel), 1);
                excode = 34009;
                break;
              case AppComHelper.ObjType.SubParcel:
                MapAccess.mapSelectLayer(hContext, this.GetNumberLayer(this.hMap, LAYERTYPE.SubParcel), 1);
                excode = 34009;
                break;
            }
            // The part condition is always appended, so conditionCount reaches at least 1 from it.
            // It becomes 2 when guid_obj is set, and only then are the conditions AND-linked.
            // Example: guid_obj set with guid_sub empty gives 34005 = guid_obj AND the CMBAD test
            // on 34006.
            int conditionCount = 0;
            if (guid_obj != Guid.Empty)
            {
              ++conditionCount;
              MapAccess.mapSelectSemanticAppend(hContext, SemHow.CMEQUAL, 34005, guid_obj.ToString());
            }
            ++conditionCount;
            if (guid_sub != Guid.Empty)
            {
              MapAccess.mapSelectSemanticAppend(hContext, SemHow.CMEQUAL, 34006, guid_sub.ToString());
            }
            else
            {
              // Without a part GUID, the 34006 condition uses CMBAD with an empty value in place
              // of CMEQUAL with the part GUID.
              MapAccess.mapSelectSemanticAppend(hContext, SemHow.CMBAD, 34006, "");
            }
            if (conditionCount > 1)
            {
              MapAccess.mapSelectSemanticLink(hContext, SemHow.CMAND);
            }
            // With no match, border1 comes back empty and its directions are not reset.
            if (MapAccess.mapSeekSiteSelectCount(this.hMap, this.hMap, hContext) > 0)
            {
              for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(this.hMap, this.hMap, h, hContext, seekType) > 0; seekType = SEEKTYPE.NEXT)
              {
                // Objects reported from another site are skipped; only objects of the main map add
                // contours or get id written.
                if (MapAccess.mapGetObjectSiteIdent(this.hMap, h) == this.hMap)
                {
                  int index = 0;
                  ClassContour classContour = MPLF.CreateContour(h, out index);
                  // A null or Empty contour is skipped, and its object does not get id written.
                  if (classContour != null && !classContour.Empty)
                  {
                    // The identifier is written and committed before the contour is stored, so a
                    // later search by excode and id finds this object. Objects whose update fails
                    // are still collected.
                    if (MapAccess.mapSemanticUpdate(h, excode, id, excode != 32900 ? 18 : 255))
                    {
                      MapAccess.mapCommitObject(h);
                    }
                    // A positive index places the contour at that 1-based position after the scan.
                    // An index of 0 or less appends it in seek order.
                    if (index > 0)
                    {
                      dictionary.Add(index, classContour);
                    }
                    else
                    {
                      border1.Contours.Add(classContour);
                    }
                  }
                }
              }
              if (dictionary.Count > 0)
              {
                // Keys are applied in ascending order. Example: unindexed [A, B] and indexed {1:
                // C, 4: D}. Key 1 is at most 2, so C is inserted at position 0, giving [C, A, B].
                // Key 4 is more than 3, so D is appended, giving [C, A, B, D]. Any key above the
                // current count is appended, so gaps in the numbering close up.
                foreach (KeyValuePair<int, ClassContour> keyValuePair in dictionary.OrderBy(p => p.Key))
                {
                  if (keyValuePair.Key <= border1.Contours.Count)
                  {
                    border1.Contours.Insert(keyValuePair.Key - 1, keyValuePair.Value);
                  }
                  else
                  {
                    border1.Contours.Add(keyValuePair.Value);
                  }
                }
              }
              // Only parcels and parts have their polygon directions reset. Building-type borders
              // keep the directions that CreateContour gave them.
              if (type == AppComHelper.ObjType.Parcel || type == AppComHelper.ObjType.SubParcel)
              {
                this.BorderDirection(ref border1);
              }
            }
            return border1;
          // Cadastral parcels and their parts are searched on the Source layer, with id compared
          // as a whole string against semantic 32900.
          case AppComHelper.ObjType.Cadastral:
          case AppComHelper.ObjType.SubCadastral:
            ClassBorder border2 = new ClassBorder();
            MapAccess.mapSelectLayer(hContext, this.GetNumberLayer(this.hMap, LAYERTYPE.Source), 1);
            MapAccess.mapSelectSemanticAppend(hContext, SemHow.CMEQUAL, 32900, id);
            // When objects carry the number directly, each one on the main map adds its contour,
            // and the same index dictionary orders them. The number is rewritten with 255 as the
            // last argument, where the branch above passes 18.
            if (MapAccess.mapSeekSiteSelectCount(this.hMap, this.hMap, hContext) > 0)
            {
              for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(this.hMap, this.hMap, h, hContext, seekType) > 0; seekType = SEEKTYPE.NEXT)
              {
                if (MapAccess.mapGetObjectSiteIdent(this.hMap, h) == this.hMap)
                {
                  int index = 0;
                  ClassContour classContour = MPLF.CreateContour(h, out index);
                  if (classContour != null && !classContour.Empty)
                  {
                    if (MapAccess.mapSemanticUpdate(h, 32900, id, 255))
                    {
                      MapAccess.mapCommitObject(h);
                    }
                    if (index > 0)
                    {
                      dictionary.Add(index, classContour);
                    }
                    else
                    {
                      border2.Contours.Add(classContour);
                    }
                  }
                }
              }
              if (dictionary.Count > 0)
              {
                foreach (KeyValuePair<int, ClassContour> keyValuePair in dictionary.OrderBy(p => p.Key))
                {
                  if (keyValuePair.Key <= border2.Contours.Count)
                  {
                    border2.Contours.Insert(keyValuePair.Key - 1, keyValuePair.Value);
                  }
                  else
                  {
                    border2.Contours.Add(keyValuePair.Value);
                  }
                }
              }
            }
            else
            {
              // No object carries the bare number, so numbered variants are tried in turn: id(1),
              // id(2) and so on. Example: for id N with objects N(1) and N(2) on the map, both
              // contours are added and the loop stops at N(3), the first search that finds
              // nothing. Indexes are ignored here.
              int counter = 0;
              while (true)
              {
                // The previous candidate's condition is cleared, so each search tests only the
                // current numbered string.
                MapAccess.mapSelectSemanticClear(hContext);
                string str = string.Format("{0}({1})", id, ++counter);
                MapAccess.mapSelectSemanticAppend(hContext, SemHow.CMEQUAL, 32900, str);
                // Only the first object found for each numbered string is read. Further objects
                // with the same string are not collected.
                if (MapAccess.mapSeekSiteSelectObject(this.hMap, this.hMap, h, hContext, SEEKTYPE.FIRST) != 0)
                {
                  int index = 0;
                  // A match on another site adds nothing, and the loop moves on to the next
                  // number.
                  if (MapAccess.mapGetObjectSiteIdent(this.hMap, h) == this.hMap)
                  {
                    ClassContour classContour = MPLF.CreateContour(h, out index);
                    if (classContour != null && !classContour.Empty)
                    {
                      border2.Contours.Add(classContour);
                    }
                    // Once counter passes 100000 the loop ends, even while matches keep coming.
                    if (counter > 100000)
                    {
                      break;
                    }
                  }
                }
                else
                {
                  break;
                }
              }
            }
            // Cadastral borders always get their directions reset, whichever search filled them.
            this.BorderDirection(ref border2);
            return border2;
        }
      }
      finally
      {
        MapAccess.mapFreeObject(h);
        MapAccess.mapDeleteSelectContext(hContext);
      }
      // Zone, and any type not listed in the switch, reaches this line and gets an empty border.
      return new ClassBorder();
    }

    /// <summary>
    /// Получить номер слоя в карте
    /// </summary>
    /// <param name="hMap">heandle карты</param>
    /// <param name="source">Тип слоя</param>
    /// <returns>Номер</returns>
    public int GetNumberLayer(int hMap, LAYERTYPE source)
    {
      // Maps the layer type to the fixed layer name in the map. Source, Parcel, SubParcel, OKS and
      // Zone each have exactly one name.
      string lname = string.Empty;
      switch (source)
      {
        case LAYERTYPE.Source:
          lname = "КАДАСТРОВЫЙ_УЧАСТОК";
          break;
        case LAYERTYPE.Parcel:
          lname = "УЧАСТОК";
          break;
        case LAYERTYPE.SubParcel:
          lname = "ЧАСТИ_УЧАСТКА";
          break;
        case LAYERTYPE.OKS:
          lname = "ЗДАНИЯ, СООРУЖЕНИЯ";
          break;
        case LAYERTYPE.Zone:
          lname = "ЗОНЫ";
          break;
      }
      // Linear search over all layers by exact, case-sensitive name. The first equal name wins,
      // and -1 means no layer has that name. mapGetLayerCount is called again on every pass.
      for (int index = 0; index < MapAccess.mapGetLayerCount(hMap); ++index)
      {
        if (MapAccess.netGetLayerName(hMap, index) == lname)
        {
          return index;
        }
      }
      return -1;
    }

    /// <summary>
    /// Установка контура на приведение
    /// </summary>
    /// <param name="type">Функция</param>
    /// <param name="id">Идентификатор</param>
    /// <param name="guid_obj">Идентификатор объекта</param>
    /// <param name="guid_sub">Идентификатор части</param>
    /// <param name="border">Контур</param>
    public void SetBorder(AppComHelper.ObjType type, int id, Guid guid_obj, Guid guid_sub, MainDll.general.ClassBorder border)
    {
      // Writes each contour of border to its own map object, which is found by the contour's GUID
      // in 34007. A found object is updated, extra matches are deleted, and a missing object is
      // created. An exception reaches the caller after the handles are freed.
      int context = MapAccess.mapCreateSiteSelectContext(this.hMap, this.hMap);
      int hObj = MapAccess.mapCreateObject(this.hMap, 1, KIND.IDDOUBLE2, 0);
      try
      {
        // Picks the semantic that receives id: 34008 for building types and ObjType value 12,
        // 34009 for parcels and parts, 32900 for cadastral types. Any other type leaves 0, and
        // then a found object gets id written under code 0 and a new object gets no id semantic.
        int excode = 0;
        switch (type)
        {
          case AppComHelper.ObjType.OT_build:
          case AppComHelper.ObjType.OT_construction:
          case AppComHelper.ObjType.OT_uncompleted:
          case (AppComHelper.ObjType)12:
            excode = 34008;
            break;
          case AppComHelper.ObjType.Parcel:
          case AppComHelper.ObjType.SubParcel:
            excode = 34009;
            break;
          case AppComHelper.ObjType.Cadastral:
          case AppComHelper.ObjType.SubCadastral:
            excode = 32900;
            break;
        }
        
        // An empty Contours list writes nothing. The contours are processed in list order, one
        // search per contour.
        for (int index = 0; index < border.Contours.Count; ++index)
        {
          MapAccess.mapSelectSemanticAppend(context, SemHow.CMEQUAL, 34007, border.Contours[index].GUID.ToString());
          if (MapAccess.mapSeekSelectObjectCount(this.hMap, context) > 0)
          {
            for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSelectObject(this.hMap, hObj, context, seekType) > 0; seekType = SEEKTYPE.NEXT)
            {
              // The first match receives id, the non-empty GUIDs and the contour's geometry. Every
              // further object with the same contour GUID is deleted, so one object per contour
              // remains.
              if (seekType == SEEKTYPE.FIRST)
              {
                MapAccess.mapSemanticUpdate(hObj, excode, id.ToString(), 18);
                if (guid_obj != Guid.Empty)
                {
                  MapAccess.mapSemanticUpdate(hObj, 34005, guid_obj.ToString(), 256);
                }
                if (guid_sub != Guid.Empty)
                {
                  MapAccess.mapSemanticUpdate(hObj, 34006, guid_sub.ToString(), 256);
                }
                MPLF.UpdateObject(this.hMap, hObj, border.Contours[index]);
              }
              else
              {
                MapAccess.mapDeleteObject(hObj);
              }
            }
          }
          else
          {
            // No object has this contour's GUID, so a new one is built. Its semantics carry the
            // type, id under the kind chosen by excode (CadNum, or SemanticType values 29 or 28),
            // the non-empty GUIDs and the contour GUID. MPLF.GetExcode picks the object's code
            // from these and from the contour's type and LType.
            List<AppComHelper.SEMANTIC> semantics = new List<AppComHelper.SEMANTIC>();
            semantics.Add(new AppComHelper.SEMANTIC(AppComHelper.SemanticType.TypeObject, type));
            switch (excode)
            {
              case 32900:
                semantics.Add(new AppComHelper.SEMANTIC(AppComHelper.SemanticType.CadNum, id));
                break;
              case 34008:
                semantics.Add(new AppComHelper.SEMANTIC((AppComHelper.SemanticType)29, id));
                break;
              case 34009:
                semantics.Add(new AppComHelper.SEMANTIC((AppComHelper.SemanticType)28, id));
                break;
            }
            if (guid_obj != Guid.Empty)
            {
              semantics.Add(new AppComHelper.SEMANTIC((AppComHelper.SemanticType)25, guid_obj.ToString()));
            }
            if (guid_sub != Guid.Empty)
            {
              semantics.Add(new AppComHelper.SEMANTIC((AppComHelper.SemanticType)26, guid_sub.ToString()));
            }
						semantics.Add(new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Conture_index, border.Contours[index].GUID.ToString()));
            int contourExcode = MPLF.GetExcode(semantics, border.Contours[index].TypeContour, border.Contours[index].LType);
            // Only Line, Point and Square contours are created. Any other contour type leaves
            // local at ALL and is skipped without an error.
            OBJLOCAL local = OBJLOCAL.ALL;
            switch (border.Contours[index].TypeContour)
            {
              case AppComHelper.ContourType.Line:
                local = OBJLOCAL.LINE;
                break;
              case AppComHelper.ContourType.Point:
                local = OBJLOCAL.POINT;
                break;
              case AppComHelper.ContourType.Square:
                local = OBJLOCAL.SQUARE;
                break;
            }
            if (local != OBJLOCAL.ALL)
            {
              // For a Cadastral border with more than one contour, the loop index is passed as the
              // last argument, so the first contour gets 0 and the next gets 1. Every other case
              // passes 0. CreateObjectOnPlan numbers such contours from 1.
              MPLF.CreateObject(this.hMap, this.hMap, contourExcode, local, semantics, border.Contours[index], false, type == AppComHelper.ObjType.Cadastral && border.Contours.Count > 1 ? index : 0);
            }
          }
          // The context keeps its conditions, so it is cleared after each contour. Otherwise the
          // next contour's GUID would be searched together with this one's.
          MapAccess.mapClearSelectContext(context);
        }
      }
      finally
      {
        MapAccess.mapFreeObject(hObj);
        MapAccess.mapDeleteSelectContext(context);
      }
    }

    /// <summary>
    /// Метод для получения объекта цвета для функций карты
    /// </summary>
    /// <param name="r">Красный компонент оттенка</param>
    /// <param name="g">Зелёный компонент оттенка</param>
    /// <param name="b">Синий компонент оттенка</param>
    /// <returns>Цвет</returns>
    private int RGB(int r, int g, int b)
    {
      // Packs the components as 0x00BBGGRR, with red in the low byte. Each argument is cut to its
      // low byte first. Example: RGB(0, 0, 255) = 255 << 16 = 16711680 (0xFF0000), and RGB(300, 0,
      // 0) = 44, because 300 is cut to 44.
      return (int) (byte) r | (int) (byte) g << 8 | (int) (byte) b << 16;
    }

    /// <summary>
    /// Установка контур на карте
    /// </summary>
    /// <param name="id">идентификатор</param>
    /// <param name="border">Контур</param>
    /// <param name="type">Функция</param>
    /// <param name="index">Номер для зоны</param>
    public void SetMultiContour(object id, MainDll.general.ClassBorder border, AppComHelper.ObjType type, int index)
    {
      // Writing counterpart of GetMultiContour. The same excode table, extended with 32900 for
      // cadastral types, finds the object or objects for id.
      int context = MapAccess.mapCreateSiteSelectContext(this.hMap, this.hMap);
      int hObj = MapAccess.mapCreateObject(this.hMap, 1, KIND.IDDOUBLE2, 0);
      try
      {
        int excode = 34100;
        if (type == AppComHelper.ObjType.Parcel)
        {
          excode = 34200;
        }
        if (type == AppComHelper.ObjType.SubParcel)
        {
          excode = 34201;
        }
        if (type == (AppComHelper.ObjType)12)
        {
          excode = 34101;
        }
        if (type == AppComHelper.ObjType.Zone)
        {
          excode = 34301;
        }
        if (type == AppComHelper.ObjType.Cadastral || type == AppComHelper.ObjType.SubCadastral)
        {
          excode = 32900;
        }
        // Non-zone types: exactly one matching object is updated with the whole border. More than
        // one match is logged and nothing changes. No match also changes nothing, because this
        // branch never creates an object.
        if (type != AppComHelper.ObjType.Zone)
        {
          // id is an object and is matched through ToString, so an int and its string form select
          // the same objects.
          MapAccess.mapSelectSemanticAppend(context, SemHow.CMEQUAL, excode, id.ToString());
          int count = MapAccess.mapSeekSelectObjectCount(this.hMap, context);
          if (count == 1 && MapAccess.mapSeekSelectObject(this.hMap, hObj, context, SEEKTYPE.FIRST) > 0)
          {
            MPLF.UpdateObject(this.hMap, hObj, border);
            return;
          }
          if (count > 1)
          {
            AppComHelper.MSF.logWriter(string.Format("Ошибка объекта с ID = {0}: количество объектов на карте = {1}", id, count), true);
            return;
          }
        }
        else
        {
          // Zones are written contour by contour. Each contour's object is found by id (34301),
          // zone index (34001) and contour position (34002), AND-linked. This relies on the tags
          // that ZoneAppendSemantic and GetSelectObjects(ref ClassZone) write.
          for (int contourIndex = 0; contourIndex < border.Contours.Count; ++contourIndex)
          {
            // Clearing first keeps the previous contour's position out of this search.
            MapAccess.mapSelectSemanticClear(context);
            MapAccess.mapSelectSemanticAppend(context, SemHow.CMEQUAL, excode, id.ToString());
            MapAccess.mapSelectSemanticAppend(context, SemHow.CMEQUAL, 34001, index.ToString());
            MapAccess.mapSelectSemanticAppend(context, SemHow.CMEQUAL, 34002, contourIndex.ToString());
            MapAccess.mapSelectSemanticLink(context, SemHow.CMAND);
            if (MapAccess.mapSeekSelectObjectCount(this.hMap, context) > 0)
            {
              for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSelectObject(this.hMap, hObj, context, seekType) > 0; seekType = SEEKTYPE.NEXT)
              {
                // The first match gets this contour's geometry, and the other objects with the
                // same three values are deleted.
                if (seekType == SEEKTYPE.FIRST)
                {
                  MPLF.UpdateObject(this.hMap, hObj, border.Contours[contourIndex]);
                }
                else
                {
                  MapAccess.mapDeleteObject(hObj);
                }
              }
            }
            else
            {
              // A new zone object stores id, zone index and contour position under SemanticType
              // values 19, 14 and 4. Its code comes from GetExcode for a Square contour with
              // LandType -1, and it is created as a polygon.
              List<AppComHelper.SEMANTIC> semantics = new List<AppComHelper.SEMANTIC>();
              semantics.Add(new AppComHelper.SEMANTIC(AppComHelper.SemanticType.TypeObject, AppComHelper.ObjType.Zone));
              semantics.Add(new AppComHelper.SEMANTIC((AppComHelper.SemanticType)19, id));
              semantics.Add(new AppComHelper.SEMANTIC((AppComHelper.SemanticType)14, index));
              semantics.Add(new AppComHelper.SEMANTIC((AppComHelper.SemanticType)4, contourIndex));
              int zoneExcode = MPLF.GetExcode(semantics, AppComHelper.ContourType.Square, (AppComHelper.LandType)(-1));
              // type is Zone in this branch, so the Cadastral test is always false and 0 is passed
              // as the contour index.
              MPLF.CreateObject(this.hMap, this.hMap, zoneExcode, OBJLOCAL.SQUARE, semantics, border.Contours[contourIndex], false, type == AppComHelper.ObjType.Cadastral && border.Contours.Count > 1 ? contourIndex : 0);
            }
          }
        }
      }
      finally
      {
        MapAccess.mapFreeObject(hObj);
        MapAccess.mapDeleteSelectContext(context);
      }
    }

    /// <summary>
    /// Функция для выбора в класс Участков или Кадастровых участков и т.д из выбранных объектов на панорамне карте
    /// </summary>
    /// <param name="progressBar">Индикатор выполнения</param>
    public void GetSelectObjects(ProgressBar progressBar)
    {
      // The bar is reset before the MSF.Ground check, so it shows 0 even when there is no ground
      // to fill.
      progressBar.Value = 0;
      if (MSF.Ground == null)
      {
        return;
      }

      // Nothing happens unless something is selected on the map.
      if (MapAccess.mapGetTotalSelectFlag(this.hMap) > 0)
      {
        int h = MapAccess.mapCreateObject(this.hMap, 1, KIND.IDDOUBLE2, 0);
        // The array returned by MPLF.CloseSiteForMap is handed back to MPLF.OpenSiteForMap in
        // finally, so the two calls stay paired even after an exception.
        object[] maps = MPLF.CloseSiteForMap(this.hMap);
        try
        {
          // Maximum is the total selected count, and the bar advances once for every object
          // visited, skipped ones included.
          progressBar.Maximum = MapAccess.mapTotalSeekObjectCount(this.hMap);
          SEEKTYPE seekType = SEEKTYPE.FIRST;
          while (MapAccess.mapTotalSeekObject(this.hMap, h, seekType) > 0)
          {
            progressBar.Value = progressBar.Value + 1;
            seekType = SEEKTYPE.NEXT;
            // Each selected object from another site shows its own message box, so a selection
            // with several such objects shows it several times. The scan then goes on.
            if (MapAccess.mapGetObjectSiteIdent(this.hMap, h) != this.hMap)
            {
              MessageBox.Show("Выделяйте объекты только на основной карте");
            }
            else
            {
              // Only polygon objects are taken; points and lines are passed over.
              if (MapAccess.mapObjectLocal(h) != OBJLOCAL.SQUARE)
              {
                continue;
              }
              // Parcels are recognised by segment name, and myTask.GetParcelGUID supplies their
              // GUID. A GUID already in Ground is not added a second time.
              if (MapAccess.netSegmentName(h) == "УЧАСТОК")
              {
                Guid parcelGuid = myTask.GetParcelGUID(h, MSF.Ground.ID);

                // участка нет в участках
                if (!MSF.Ground.ParcelContains(parcelGuid))
                {
                  ClassParcel classParcel = new ClassParcel(MSF.Ground.ID, parcelGuid);
                  MSF.Ground.Parcels.Add(classParcel);
                }
              }
              else if (MapAccess.netSegmentName(h) == "КАДАСТРОВЫЙ_УЧАСТОК")
              {
                string _number = string.Empty;

                // The cadastral number is read from semantic 32900. A number containing '/' is
                // skipped. A '(k)' suffix is cut off and the rest trimmed, so N(2) becomes N and
                // all numbered pieces of one parcel lead to the same entry.
                int semNumber = MapAccess.mapSemanticNumber(h, 32900);
                if (semNumber > 0)
                {
                  _number = MapAccess.netSemanticValue(h, semNumber);
                  if (_number.Contains("/"))
                    continue;
                  else if (_number.Contains("("))
                  {
                    _number = _number.Substring(0, _number.IndexOf("(")).Trim();
                  }
                }

                // An empty number, or one already in Ground, adds nothing. GetBorder then collects
                // every contour of that number, including the N(1), N(2) pieces when the bare
                // number is absent. More than one contour gives ParcelType.Mult, otherwise Multy.
                if (!string.IsNullOrEmpty(_number) && MSF.Ground.GetCadastralByNumber(_number) == null)
                {
                  ClassBorder border = GetBorder(AppComHelper.ObjType.Cadastral, _number, Guid.Empty, Guid.Empty);
                  ClassCadastral classCadastral = new ClassCadastral(border.ContourCount > 1 ? AppComHelper.ParcelType.Mult : AppComHelper.ParcelType.Multy, _number, border);

                  // Sub-cadastral parts are attached before the cadastral is added to Ground. They
                  // are only filled when the current VP is Ground.
                  GetSubCadastarlMultyContour(ref classCadastral);

                  MSF.Ground.Cadastrals.Add(classCadastral);
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          // Any exception stops the scan and is logged, not rethrown. Parcels and cadastrals added
          // before it stay in Ground.
          MSF.WriteError("GetSelectObjects Ground", ex, false);
        }
        finally
        {
          MPLF.OpenSiteForMap(hMap, maps);
          MapAccess.mapFreeObject(h);
        }
      }
    }

    /// <summary>
    /// For every contour, polygon 0 is set to DIRECTION.Left and every later polygon to Right,
    /// replacing whatever direction was there. Example: a contour with three polygons gets Left,
    /// Right, Right. Only the border's contents change, not the reference.
    /// </summary>
    private void BorderDirection(ref ClassBorder border)
    {
      for (int contourIndex = 0; contourIndex < border.ContourCount; ++contourIndex)
      {
        for (int polygonIndex = 0; polygonIndex < border.Contours[contourIndex].PolyCount; ++polygonIndex)
        {
          border.Contours[contourIndex].Polygons[polygonIndex].SetDirection(polygonIndex == 0 ? AppComHelper.DIRECTION.Left : AppComHelper.DIRECTION.Right);
        }
      }
    }

    /// <summary>
    /// Функция для выбора Кадастровых участков из выбранных объектов на панорамне карте для технического плана
    /// </summary>
    /// <param name="techPlan">Технический план</param>
    public void GetSelectParents(ref ClassTP techPlan)
    {
      // Fills techPlan.Parents with the cadastral parcels in the map selection. A null plan does
      // nothing, and so does an empty selection.
      if (techPlan == null)
      {
        return;
      }

      if (MapAccess.mapGetTotalSelectFlag(this.hMap) > 0)
      {
        int h = MapAccess.mapCreateObject(this.hMap, 1, KIND.IDDOUBLE2, 0);
        object[] maps = MPLF.CloseSiteForMap(this.hMap);
        try
        {
          SEEKTYPE seekType = SEEKTYPE.FIRST;
          while (MapAccess.mapTotalSeekObject(this.hMap, h, seekType) > 0)
          {
            seekType = SEEKTYPE.NEXT;
            // Objects from another site show a message and are skipped.
            if (MapAccess.mapGetObjectSiteIdent(this.hMap, h) != this.hMap)
            {
              MessageBox.Show("Выделяйте объекты только на основной карте");
              continue;
            }

            // Unlike GetSelectObjects, objects are not filtered by localization and no
            // sub-cadastral parts are collected. The number handling is the same: '/' numbers are
            // skipped and '(k)' suffixes removed.
            if (MapAccess.netSegmentName(h) == "КАДАСТРОВЫЙ_УЧАСТОК")
            {
              string _number = string.Empty;
              
              int semNumber = MapAccess.mapSemanticNumber(h, 32900);
              if (semNumber > 0)
              {
                _number = MapAccess.netSemanticValue(h, semNumber);
                if (_number.Contains("/"))
                  continue;
                else if (_number.Contains("("))
                {
                  _number = _number.Substring(0, _number.IndexOf("(")).Trim();
                }
              }

              // A number already among the parents is not added again. Each new parent's border
              // comes from GetBorder, numbered pieces included.
              if (!string.IsNullOrEmpty(_number) && techPlan.GetParentByNumber(_number) == null)
              {
                ClassBorder border = GetBorder(AppComHelper.ObjType.Cadastral, _number, Guid.Empty, Guid.Empty);
                ClassCadastral classCadastral = new ClassCadastral(border.ContourCount > 1 ? AppComHelper.ParcelType.Mult : AppComHelper.ParcelType.Multy, _number, border);
                techPlan.Parents.Add(classCadastral);
              }
            }
          }
        }
        catch (Exception ex)
        {
          MSF.WriteError("GetSelectObjects", ex, false);
        }
        finally
        {
          MPLF.OpenSiteForMap(hMap, maps);
          MapAccess.mapFreeObject(h);
        }
      }
    }

    /// <summary>
    /// Функция для выбора контуров из выбранных объектов на панорамне карте
    /// </summary>
    /// <param name="type">Тип данных</param>
    /// <param name="_id">Идентификатор объекта для сравнения тех и межевго плана</param>
    /// <param name="_guid_obj">Идентификатор объекта для сравнения тех и межевго плана</param>
    /// <param name="_guid_sub">Идентификатор части для сравнения тех и межевго плана</param>
    /// <returns>Контуры</returns>
    public ClassContour[] GetSelectContours(AppComHelper.ObjType type, int _id, Guid _guid_obj, Guid _guid_sub)
    {
      // Returns null unless _id is positive and something is selected. null also comes back on
      // Cancel, on an exception, for a type outside the two handled groups, or when no contour was
      // collected.
      if (_id > 0 && MapAccess.mapGetTotalSelectFlag(this.hMap) > 0)
      {
        int h = MapAccess.mapCreateObject(this.hMap, 1, KIND.IDDOUBLE2, 0);
        object[] maps = MPLF.CloseSiteForMap(this.hMap);
        try
        {
          // excode decides both which semantic gets _id and which segment names are accepted
          // below. _type only fills in the prompt text.
          int excode = 0;
          string _type = string.Empty;
          switch (type)
          {
            case AppComHelper.ObjType.OT_build:
            case AppComHelper.ObjType.OT_construction:
            case AppComHelper.ObjType.OT_uncompleted:
            case (AppComHelper.ObjType)12:
              excode = 34008;
              _type = "Технического плана";
              break;
            case AppComHelper.ObjType.Parcel:
            case AppComHelper.ObjType.SubParcel:
              excode = 34009;
              _type = "Межевого плана";
              break;
          }

          if (excode > 0)
          {
            // Works in two passes. The first collects object keys and asks every question; the
            // second writes the semantics. A Cancel in the first pass therefore returns before any
            // object is changed.
            List<int> objectKeys = new List<int>();
            Dictionary<int, ClassContour> dictionary = new Dictionary<int, ClassContour>();
            List<ClassContour> contours = new List<ClassContour>();

            SEEKTYPE seekType = SEEKTYPE.FIRST;
            while (MapAccess.mapTotalSeekObject(this.hMap, h, seekType) > 0)
            {
              seekType = SEEKTYPE.NEXT;
              // Building types accept objects of segment "ЗДАНИЯ, СООРУЖЕНИЯ", and parcel types
              // accept "УЧАСТОК" and "ЧАСТИ_УЧАСТКА". && binds tighter than ||, so each excode is
              // paired only with its own names.
              if (excode == 34008 && MapAccess.netSegmentName(h) == "ЗДАНИЯ, СООРУЖЕНИЯ" || excode == 34009 && (MapAccess.netSegmentName(h) == "УЧАСТОК" || MapAccess.netSegmentName(h) == "ЧАСТИ_УЧАСТКА"))
              {
                int objectKey = MapAccess.mapObjectKey(h);
                // Without a part GUID, the check uses 34005. An object already carrying _guid_obj
                // is skipped without a prompt and is not returned. An object without 34005 is
                // taken without a prompt. A different value asks the user.
                if (_guid_sub == Guid.Empty)
                {
                  int semNumber = MapAccess.mapSemanticNumber(h, 34005);
                  if (semNumber > 0)
                  {
                    Guid result;
                    if (Guid.TryParse(MapAccess.netSemanticValue(h, semNumber), out result) && _guid_obj == result)
                      continue;

                    // Yes falls through and the key is taken, No skips this object, and Cancel
                    // ends the method with null.
                    DialogResult dialogResult = MessageBox.Show(string.Format("Объект с номером на карте {0}уже входит в состав другого {1}.\nДля добавления данного Объекта нажмите \"Да\".\nДля продолжения (Пропустить) нажмите \"Нет\".", objectKey, _type), "Внимание!", MessageBoxButtons.YesNoCancel);
                    if (dialogResult == DialogResult.Cancel)
                    {
                      return null;
                    }

                    if (dialogResult == DialogResult.No)
                    {
                      continue;
                    }
                  }
                }
                else
                {
                  // With a part GUID, the same rule is applied to 34006 and _guid_sub.
                  int semNumber = MapAccess.mapSemanticNumber(h, 34006);
                  if (semNumber > 0)
                  {
                    Guid result;
                    if (Guid.TryParse(MapAccess.netSemanticValue(h, semNumber), out result) && _guid_sub == result)
                      continue;

                    DialogResult dialogResult = MessageBox.Show(string.Format("Объект с номером на карте {0}уже входит в состав другого {1}.\nДля добавления данного Объекта нажмите \"Да\".\nДля продолжения (Пропустить) нажмите \"Нет\".", objectKey, _type), "Внимание!", MessageBoxButtons.YesNoCancel);
                    if (dialogResult == DialogResult.Cancel)
                    {
                      return null;
                    }

                    if (dialogResult == DialogResult.No)
                    {
                      continue;
                    }
                  }
                }

                objectKeys.Add(objectKey);
              }
            }
            // Objects are loaded again by key on the main map. A key that no longer resolves is
            // skipped.
            foreach (int iObj in objectKeys)
            {
              if (MapAccess.mapSeekSiteObject(hMap, hMap, h, iObj) > 0)
              {
                int index = 0;
                ClassContour classContour = MPLF.CreateContour(h, out index);
                // Every reloaded object is bound to the caller: _id under excode and _guid_obj in
                // 34005 (written even when it is Guid.Empty). 34006 is set to _guid_sub or
                // cleared, and the object is committed.
                if (classContour != null)
                {
                  MapAccess.mapSemanticUpdate(h, excode, _id.ToString(), 18);
                  MapAccess.mapSemanticUpdate(h, 34005, _guid_obj.ToString(), 256);
                  if (_guid_sub != Guid.Empty)
                  {
                    MapAccess.mapSemanticUpdate(h, 34006, _guid_sub.ToString(), 256);
                  }
                  else
                  {
                    MapAccess.mapSemanticCleare(h, 34006);
                  }
                  MapAccess.mapCommitObject(h);
                  if (index > 0)
                  {
                    dictionary.Add(index, classContour);
                  }
                  else
                  {
                    contours.Add(classContour);
                  }
                }
              }
            }
            if (dictionary.Count > 0)
            {
              // Ordered as in GetBorder: contours with a positive index are inserted at their
              // 1-based place after the scan, and the others keep seek order. Two objects with the
              // same index make Add throw; the exception is logged and null is returned.
              foreach (KeyValuePair<int, ClassContour> keyValuePair in dictionary.OrderBy(p => p.Key))
              {
                if (keyValuePair.Key <= contours.Count)
                {
                  contours.Insert(keyValuePair.Key - 1, keyValuePair.Value);
                }
                else
                {
                  contours.Add(keyValuePair.Value);
                }
              }
            }

            // An empty result comes back as null, not as an empty array.
            if (contours.Count > 0)
            {
              return contours.ToArray();
            }
          }
        }
        catch (Exception ex)
        {
          MSF.WriteError("GetSelectObjects", ex, false);
        }
        finally
        {
          MPLF.OpenSiteForMap(hMap, maps);
          MapAccess.mapFreeObject(h);
        }
      }
      return null;
    }

    /// <summary>
    /// Метод для очистки семантик указанного объекта или части объекта
    /// </summary>
    /// <param name="guid_object">Идентификатор объекта</param>
    /// <param name="guid_sub">Идентификатор части объекта</param>
    /// <param name="guid_contour">Идентификатор контура</param>
    public void CleareObject(Guid guid_object, Guid guid_sub, Guid guid_contour)
    {

      // Removes semantics 34005 through 34009 from every object that matches the given GUIDs and
      // commits each object. With no match nothing happens.
      int context = MapAccess.mapCreateSiteSelectContext(this.hMap, this.hMap);
      int h = MapAccess.mapCreateObject(this.hMap, 1, KIND.IDDOUBLE2, 0);
      try
      {
        // conditionCount is always at least 1, because one 34006 condition is always added. CMAND
        // is therefore applied whenever guid_object or guid_contour is set as well.
        int conditionCount = 0;
        if (guid_object != Guid.Empty)
        {
          MapAccess.mapSelectSemanticAppend(context, SemHow.CMEQUAL, 34005, guid_object.ToString());
          ++conditionCount;
        }
        if (guid_sub != Guid.Empty)
        {
          ++conditionCount;
          MapAccess.mapSelectSemanticAppend(context, SemHow.CMEQUAL, 34006, guid_sub.ToString());
        }
        else
        {
          ++conditionCount;
          MapAccess.mapSelectSemanticAppend(context, SemHow.CMBAD, 34006, "");
        }
        if (guid_contour != Guid.Empty)
        {
          ++conditionCount;
          MapAccess.mapSelectSemanticAppend(context, SemHow.CMEQUAL, 34007, guid_contour.ToString());
        }
        if (conditionCount > 1)
        {
          MapAccess.mapSelectSemanticLink(context, SemHow.CMAND);
        }
        // Returning inside try still runs finally, so the context and object handle are released.
        if (MapAccess.mapSeekSelectObjectCount(this.hMap, context) <= 0)
          return;
        for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSelectObject(this.hMap, h, context, seekType) > 0; seekType = SEEKTYPE.NEXT)
        {
          MapAccess.mapSemanticCleare(h, 34005);
          MapAccess.mapSemanticCleare(h, 34006);
          MapAccess.mapSemanticCleare(h, 34007);
          MapAccess.mapSemanticCleare(h, 34008);
          MapAccess.mapSemanticCleare(h, 34009);
          MapAccess.mapCommitObject(h);
        }
      }
      finally
      {
        MapAccess.mapFreeObject(h);
        MapAccess.mapDeleteSelectContext(context);
      }
    }

    /// <summary>
    /// Функция для выбора в класс Судебных Зон из выбранных объектов на панорамне карте
    /// </summary>
    public void GetSelectObjects(ref ClassZone zone)
    {
      // Adds each selected "ЗОНЫ" object to zone's border as a new contour. Each object is tagged
      // with the zone set ID, the zone index and its contour position. A null zone does nothing.
      if (zone == null)
      {
        return;
      }

      if (MapAccess.mapGetTotalSelectFlag(this.hMap) > 0)
      {
        int h = MapAccess.mapCreateObject(this.hMap, 1, KIND.IDDOUBLE2, 0);
        object[] maps = MPLF.CloseSiteForMap(this.hMap);
        try
        {
          SEEKTYPE seekType = SEEKTYPE.FIRST;
          while (MapAccess.mapTotalSeekObject(this.hMap, h, seekType) > 0)
          {
            seekType = SEEKTYPE.NEXT;

            if (MapAccess.netSegmentName(h) == "ЗОНЫ")
            {
              // Every existing 34301 value is deleted, one per query, until none is left. Then a
              // single new value is appended, so an object picked again carries only one zone set
              // ID.
              int semNumber = MapAccess.mapSemanticNumber(h, 34301);
              while (semNumber > 0)
              {
                MapAccess.mapDeleteSemantic(h, semNumber);
                semNumber = MapAccess.mapSemanticNumber(h, 34301);
              }
              MapAccess.mapAppendSemantic(h, 34301, MSF.Zones.ID.ToString(), 18);

              int index = 0;
              ClassContour classContour = MPLF.CreateContour(h, out index);
              // When CreateContour returns null, the object still gets the new 34301 and is
              // committed, but it gets no index semantics and no entry in the border.
              if (classContour != null)
              {
                MapAccess.mapAppendSemantic(h, 34001, zone.Index.ToString(), 18);
                // 34002 receives the count taken before Add, so the first contour picked gets 0
                // and the next gets 1. These are the positions SetMultiContour searches by.
                MapAccess.mapAppendSemantic(h, 34002, zone.Border.Contours.Count.ToString(), 18);
                zone.Border.Contours.Add(classContour);
              }
              MapAccess.mapCommitObject(h);
            }
          }
        }
        catch (Exception ex)
        {
          MSF.WriteError("GetSelectObjects", ex, false);
        }
        finally
        {
          MPLF.OpenSiteForMap(hMap, maps);
          MapAccess.mapFreeObject(h);
        }
      }
    }

    /// <summary>
    /// Функция для выбора в класс Судебных Зон из выбранных объектов на панорамне карте
    /// </summary>
    public void GetSelectObjects()
    {
      // Every selected object gets a GUID from myTask.GetZoneConturGUID, whatever its segment.
      // ZoneAppendSemantic then ignores objects outside "ЗОНЫ", and its false result is not
      // checked. Nothing happens without MSF.Zones or without a selection.
      if (MSF.Zones == null)
      {
        return;
      }

      if (MapAccess.mapGetTotalSelectFlag(this.hMap) > 0)
      {
        int h = MapAccess.mapCreateObject(this.hMap, 1, KIND.IDDOUBLE2, 0);
        object[] maps = MPLF.CloseSiteForMap(this.hMap);
        try
        {
          SEEKTYPE seekType = SEEKTYPE.FIRST;
          while (MapAccess.mapTotalSeekObject(this.hMap, h, seekType) > 0)
          {
            seekType = SEEKTYPE.NEXT;
            Guid zoneConturGuid = myTask.GetZoneConturGUID(h, MSF.Zones.ID);
            ZoneAppendSemantic(zoneConturGuid, h);
          }
        }
        catch (Exception ex)
        {
          MSF.WriteError("GetSelectObjects", ex, false);
        }
        finally
        {
          MPLF.OpenSiteForMap(hMap, maps);
          MapAccess.mapFreeObject(h);
        }
      }
    }

    /// <summary>
    /// Turns one zone object into a new ClassZone in MSF.Zones.Zones. For objects outside the
    /// "ЗОНЫ" segment it returns false and changes nothing.
    /// </summary>
    public bool ZoneAppendSemantic(Guid guid, int selObj)
    {
      if (MapAccess.netSegmentName(selObj) == "ЗОНЫ")
      {
        int semNumber = MapAccess.mapSemanticNumber(selObj, 34301);
        string _number = string.Empty;
        if (semNumber > 0)
        {
          _number = MapAccess.netSemanticValue(selObj, semNumber);
				}

				// The new zone's GUID comes from the caller, not from the map object.
				ClassZone classZone = new ClassZone();
        classZone.GUID = guid;

        semNumber = MapAccess.mapSemanticNumber(selObj, 34301);
        while (semNumber > 0)
        {
          MapAccess.mapDeleteSemantic(selObj, semNumber);
          semNumber = MapAccess.mapSemanticNumber(selObj, 34301);
        }
        MapAccess.mapAppendSemantic(selObj, 34301, MSF.Zones.ID.ToString(), 18);
        // 34001 gets the count taken before the Add, which equals the new zone's index in
        // MSF.Zones.Zones; an index of an earlier map is replaced. The object is the zone's first
        // contour (34002 = 0), as GetZoneID tags a picked zone, so SetMultiContour finds it.
        MapAccess.mapSemanticUpdate(selObj, 34001, MSF.Zones.Zones.Count.ToString(), 18);
        MapAccess.mapSemanticUpdate(selObj, 34002, "0", 18);
        // The object is committed with its new tags before the zone is added, and again after
        // UpdateBorderBD, which receives the zone set ID.
        MapAccess.mapCommitObject(selObj);
        MSF.Zones.Zones.Add(classZone);

        classZone.UpdateBorderBD(MSF.Zones.ID);
        MapAccess.mapCommitObject(selObj);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Функция для выбора в класс Частей участка из выбранных объектов на панорамне карте
    /// </summary>
    public void GetSelectSubObjects(ref ClassParcel parcel)
    {
      // Adds each selected polygon of segment "ЧАСТИ_УЧАСТКА" to parcel.SubParcels. Its GUID comes
      // from myTask.GetSubParcelGUID for the parcel's MPID and GUID. A part already present is not
      // added again, and objects from other sites are not filtered out.
      if (MapAccess.mapGetTotalSelectFlag(this.hMap) > 0)
      {
        int h = MapAccess.mapCreateObject(this.hMap, 1, KIND.IDDOUBLE2, 0);
        object[] maps = MPLF.CloseSiteForMap(this.hMap);
        try
        {
          SEEKTYPE seekType = SEEKTYPE.FIRST;
          while (MapAccess.mapTotalSeekObject(this.hMap, h, seekType) > 0)
          {
            seekType = SEEKTYPE.NEXT;
            if (MapAccess.mapObjectLocal(h) == OBJLOCAL.SQUARE && MapAccess.netSegmentName(h) == "ЧАСТИ_УЧАСТКА")
            {
              Guid subParcelGuid = myTask.GetSubParcelGUID(h, parcel.MPID, parcel.GUID);

              if (!parcel.SubParcelContains(subParcelGuid))
              {
                ClassSubParcel classSubParcel = new ClassSubParcel(parcel.MPID, parcel.GUID, subParcelGuid);
                parcel.SubParcels.Add(classSubParcel);
              }
            }
          }
        }
        catch (Exception ex)
        {
          MSF.WriteError("GetSelectSubObjects", ex, false);
        }
        finally
        {
          MPLF.OpenSiteForMap(hMap, maps);
          MapAccess.mapFreeObject(h);
        }
      }
    }


    /// <summary>
    /// Установка семантик
    /// </summary>
    /// <param name="aObj">Контур</param>
    /// <param name="type">Тип объекта</param>
    /// <param name="id">Идентификатор</param>
    /// <param name="objGuid">Идентификатор объекта</param>
    /// <param name="subGuid">Идентификатор части</param>
    /// <param name="conGuid">Идентификатор контура</param>
    public void SetSemantic(int aObj, AppComHelper.ObjType type, int id, Guid objGuid, Guid subGuid, Guid conGuid)
    {
      // Delegates to MPLF.SetSemantic, with 0 as the final argument.
      MPLF.SetSemantic(aObj, type, id, objGuid, subGuid, conGuid, 0);
    }

    /// <summary>
    /// Обновить geid у участка
    /// </summary>
    /// <param name="parcel">Участок</param>
    public void UpdateParcelGUID(ClassParcel parcel)
    {
      // Finds the single object tagged with parcel.ID in 34200, writes MPID and GUID through
      // SetSemantic, then removes 34200 and commits. After this, GetHObjByID no longer finds the
      // object by that ID.
      int objByID = GetHObjByID(AppComHelper.ObjType.Parcel, parcel.ID);
      try
      {
        // 0 means that no object matched, or that several did; then nothing is written.
        if (objByID != 0)
        {
          SetSemantic(objByID, AppComHelper.ObjType.Parcel, parcel.MPID, parcel.GUID, Guid.Empty, Guid.Empty);
          MapAccess.mapSemanticCleare(objByID, 34200);
          MapAccess.mapCommitObject(objByID);
        }
      }
      finally
      {
        // The value returned by GetHObjByID belongs to this method and is freed in finally.
        MapAccess.mapFreeObject(objByID);
      }
    }

    /// <summary>
    /// Обновить geid у части участка
    /// </summary>
    /// <param name="sub">Часть</param>
    public void UpdateSubParcelGUID(ClassSubParcel sub)
    {
      // Same steps for a part: the object tagged with sub.ID in 34201 receives MPID, ObjGUID and
      // GUID, then loses 34201.
      int objByID = GetHObjByID(AppComHelper.ObjType.SubParcel, sub.ID);
      try
      {
        if (objByID != 0)
        {
          SetSemantic(objByID, AppComHelper.ObjType.SubParcel, sub.MPID, sub.ObjGUID, sub.GUID, Guid.Empty);
          MapAccess.mapSemanticCleare(objByID, 34201);
          MapAccess.mapCommitObject(objByID);
        }
      }
      finally
      {
        MapAccess.mapFreeObject(objByID);
      }
    }

    /// <summary>
    /// Returns the value of mapSeekSelectObject for the first match when exactly one object carries
    /// id under the kind's code (34200, 34201, 34100 or 34101), and 0 otherwise. After a match h is
    /// not freed here, so callers free the returned value.
    /// </summary>
    private int GetHObjByID(AppComHelper.ObjType objType, int id)
    {
      int context = MapAccess.mapCreateSiteSelectContext(this.hMap, this.hMap);
      int h = MapAccess.mapCreateObject(this.hMap, 1, KIND.IDDOUBLE2, 0);
      try
      {
        int excode = 0;
        switch (objType)
        {
          case AppComHelper.ObjType.Parcel:
            excode = 34200;
            break;
          case AppComHelper.ObjType.SubParcel:
            excode = 34201;
            break;
          case AppComHelper.ObjType.OT_build:
          case AppComHelper.ObjType.OT_construction:
          case AppComHelper.ObjType.OT_uncompleted:
            excode = 34100;
            break;
          case (AppComHelper.ObjType)12:
            excode = 34101;
            break;
        }
        // A type outside the switch leaves excode at 0, so no search runs and 0 is returned.
        if (excode != 0)
        {
          MapAccess.mapSelectSemanticAppend(context, SemHow.CMEQUAL, excode, id.ToString());
          if (MapAccess.mapSeekSelectObjectCount(this.hMap, context) == 1)
          {
            return MapAccess.mapSeekSelectObject(this.hMap, h, context, SEEKTYPE.FIRST);
          }
        }
      }
      finally
      {
        MapAccess.mapDeleteSelectContext(context);
      }
      MapAccess.mapFreeObject(h);
      return 0;
    }

    /// <summary>
    /// Returns null when the number is already in MSF.Ground or when any exception occurs; the
    /// exception is logged. Without a loaded ground, the cadastral is always built.
    /// </summary>
    public ClassCadastral GetCadastarlMultyContour(string number)
    {
      try
      {
        if (MSF.Ground == null || MSF.Ground.GetCadastralByNumber(number) == null)
        {
          ClassBorder border = GetBorder(AppComHelper.ObjType.Cadastral, number, Guid.Empty, Guid.Empty);
          ClassCadastral classCadastral = new ClassCadastral(border.ContourCount > 1 ? AppComHelper.ParcelType.Mult : AppComHelper.ParcelType.Multy, number, border);
          // Parts are added only when MSF.GetVP is Ground; otherwise the cadastral comes back
          // without them.
          GetSubCadastarlMultyContour(ref classCadastral);
          return classCadastral;
				}
      }
      catch (Exception ex)
      {
        MSF.WriteError("GetCadastarlMultyContour", ex, false);
      }
      return null;
    }

    /// <summary>
    /// Получение контуров и геодезических данных для заданного кадастрового квартала
    /// </summary>
    /// <param name="cadastral">Класс кадастрового деления</param>
    public void GetSubCadastarlMultyContour(ref ClassCadastral cadastral)
    {
      // Does nothing unless the current VP is Ground.
      if (MSF.GetVP == AppComHelper.VP.Ground)
      {
        string mask = string.Format("{0}/*", cadastral.Number);

        int context = MapAccess.mapCreateSiteSelectContext(this.hMap, this.hMap);
        int h = MapAccess.mapCreateSiteObject(this.hMap, this.hMap, KIND.IDDOUBLE2, 0);
        try
        {
          // Layer -1 is passed with flag 0, then the Source layer with flag 1, as in GetBorder's
          // cadastral branch.
          MapAccess.mapSelectLayer(context, -1, 0);
          MapAccess.mapSelectLayer(context, this.GetNumberLayer(this.hMap, LAYERTYPE.Source), 1);
          MapAccess.mapSelectSemanticAppend(context, SemHow.CMEQUAL, 32900, mask);
          
          // All numbers are collected in one pass first. GetBorder, which creates its own context
          // and object, runs only after the scan over this context has finished.
          List<string> numbers = new List<string>();
          SEEKTYPE seekType = SEEKTYPE.FIRST;
          while (MapAccess.mapSeekSiteSelectObject(this.hMap, this.hMap, h, context, seekType) > 0)
          {
            seekType = SEEKTYPE.NEXT;
            if (MapAccess.mapGetObjectSiteIdent(this.hMap, h) == this.hMap)
            {
              int semNumber = MapAccess.mapSemanticNumber(h, 32900);
              if (semNumber != 0)
              {
                numbers.Add(MapAccess.netSemanticValue(h, semNumber));
              }
            }
          }
          foreach (string subNumber in numbers)
          {
            // The part index is the text after '/', up to any '(' suffix. Example: N/3(1) gives 3,
            // and N/3 also gives 3. A number without '/' gives start 0 and is skipped.
            int start = subNumber.IndexOf('/') + 1;
            if (start != 0)
            {
              int subIndex = subNumber.Contains('(') ? MSF.ConvertToInt32(subNumber.Substring(start, subNumber.IndexOf('(') - start).Trim()) : MSF.ConvertToInt32(subNumber.Substring(start).Trim());
              // Index 0 is skipped, and so is an index already in cadastral, so N/3 and N/3(1)
              // make one part from whichever number comes first. The full string, suffix included,
              // is passed to GetBorder.
              if (subIndex != 0 && cadastral.GetSubCadastralByNumber(subIndex) == null)
              {
                ClassBorder border = GetBorder(AppComHelper.ObjType.SubCadastral, subNumber, Guid.Empty, Guid.Empty);
                // A part whose border is null or Empty is not added.
                if (border != null && !border.Empty)
                {
                  ClassSubCadastral classSubCadastral = new ClassSubCadastral(cadastral.Number, subIndex, border);
                  cadastral.SubCadastrals.Add(classSubCadastral);
                }
              }
            }
          }
        }
        finally
        {
          MapAccess.mapFreeObject(h);
          MapAccess.mapDeleteSelectContext(context);
        }
			}
    }

    /// <summary>
    /// Очистка выделения на карте
    /// </summary>
    public void ClearSelected()
    {
      myTask.MapWindow.ClearSelect();
    }

    /// <summary>
    /// The tab index is set before selection mode starts, in the same order StartAction uses.
    /// </summary>
    public void SelectObjectsOnMap(int index)
    {
      myTask.FormTabControlIndex = index;
      myTask.StartSelectObjectsOnMap();
    }

    /// <summary>
    /// The GUIDs and the tab index are stored on the task first, so they are in place when
    /// StartSelectContoursOnMap runs.
    /// </summary>
    public void SelectContoursOnMap(Guid objGuid, Guid subGuid, int index)
    {
      myTask.ObjectGUID = objGuid;
      myTask.SubObjectGUID = subGuid;
      myTask.FormTabControlIndex = index;
      myTask.StartSelectContoursOnMap();
    }
    #endregion

    #region Функции создания рабочих файлов

    /// <summary>
    /// Создание чертежа МП
    /// </summary>
    /// <param name="ground">Объект КПТ</param>
    /// <param name="progressBar">Индикатор выполнения</param>
    /// <returns>Результат операции</returns>
    public bool CreateDraftMP(ClassGround ground, ProgressBar progressBar)
    {
      // Builds or reopens the ground's drawing as draft.sit in MSF.TempPath and hands it to the
      // drafts panel. Returns true only when a site is open at the end. Cancelling, result 2, a
      // null certificate and any exception all return false.
      int hSite = 0;
      object[] maps = null;
      DraftMP draft = null;
      try
      {
        // The DraftMP is created before the form, so the recalculation-only path below can use it.
        draft = new DraftMP(ground);

        DFrame frame = ground.Frame;
        int result = 0;
        int scale = 500;
        int paperSize = 0;
        int paperOrientation = 0;
        // Frame size multiplied by 1200 and rounded, for the option form. Example: a frame 0.25
        // wide and 0.1 high gives 300 by 120.
        Size size = new Size(Convert.ToInt32(frame.Width * 1200.0), Convert.ToInt32(frame.Height * 1200.0));
        int draftState = 0;

				// draftState for the form: 0 without a saved drawing, 1 with an unchanged one, and
				// 2 when ground.isChange is set.
				if(ground.Draft != null && !ground.Draft.Empty)
				{
					if (ground.isChange)
						draftState = 2;
					else
						draftState = 1;
				}

        using (FrmSelectOp frmSelectOp = new FrmSelectOp(size, draftState, "Чертеж"))
        {
          if (frmSelectOp.ShowDialog() == DialogResult.OK)
          {
            result = frmSelectOp.result;
            scale = frmSelectOp.scale;
            paperSize = (int)frmSelectOp.paperSize;
            paperOrientation = (int)frmSelectOp.paperOrientation;
          }
          else
          {
            return false;
          }
        }

        // result 2 recalculates the drawing only to store point types on MSF.Ground and save it.
        // No site is built and false is returned.
        if (result == 2 && draft != null)
        {
          draft.CreateDraftMP(scale, progressBar);

          MSF.Ground.SetPointType(draft.PointNT);
          MSF.Ground.Save();
          return false;
        }

        // From here on the main map's other sites stay closed. On success their array goes to
        // SetDraftsSetting and myTask; only the catch block reopens them.
        maps = MPLF.CloseSiteForMap(this.hMap);
        string sitePath = MSF.TempPath + "draft.sit";
        // The new site uses the resource file named by the main map's rsc ident, taken from the
        // main map's directory.
        string rscPath = MapAccess.netGetMapPath(this.hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(this.hMap, this.hMap));

        // result 1 reuses the saved drawing: it is written to TempPath and draft.sit is opened. If
        // saving or opening fails, hSite stays 0 and the drawing is built from scratch below.
        if (result == 1)
        {
					if (ground.Draft.SaveFile(MSF.TempPath, 0))
						hSite = MapAccess.mapOpenSiteForMap(this.hMap, sitePath, 0);
        }

        // Building path. It is also taken when the form returned a result other than 1 or 2.
        if (hSite == 0)
        {
          if (this.enginer.X509Cert == null)
          {
            return false;
          }
          // This call fills PointNT, ListEdge and ListTitle, which are read right after it, so it
          // must come first.
          draft.CreateDraftMP(scale, progressBar);

          List<AppComHelper.PointDraft> points = draft.PointNT.Values.ToList();
          List<AppComHelper.EdgeDraft> listEdge = draft.ListEdge;
          List<AppComHelper.TitleDraft> listTitle = draft.ListTitle;
          CREATESITE info = new CREATESITE();
          info.Length = Marshal.SizeOf(typeof(CREATESITE));
          // Scale, paper size and orientation are stored in the site name, joined by '_', for
          // example 500_0_1. CreateDraftPicture splits the site name on '_' to get them back.
          info.MapName = string.Format("{0}_{1}_{2}", scale, paperSize, paperOrientation);
          info.MapType = MAPTYPE.LARGESCALE;
          info.MaterialProjection = 0;
          info.Scale = MapAccess.mapGetMapScale(this.hMap);
          info.FirstMainParallel = 0.0;
          info.SecondMainParallel = 0.0;
          info.AxisMeridian = 0.0;
          info.MainPointParallel = 0.0;
          if (this.enginer.X509Cert == null)
          {
            return false;
          }
          hSite = MapAccess.mapCreateAndAppendSite(this.hMap, sitePath, rscPath, ref info);
          if (hSite == 0)
          {
            throw new Exception("Ошибка создания \"Чертежа\"");
          }
          progressBar.Minimum = 0;
          progressBar.Value = 0;
          // One step per title, two per point (label and point object) and one per edge. Example:
          // 3 titles, 10 points and 12 edges give 35. Edges of type Remove are not drawn and do
          // not advance the bar.
          progressBar.Maximum = listTitle.Count + points.Count * 2 + listEdge.Count;
          for (int i = 0; i < listTitle.Count; ++i)
          {
            AppComHelper.ExistenceType titleType = listTitle[i].TitleType;
            AppComHelper.EDGE lineTitle = listTitle[i].LineTitle;
            string definition = listTitle[i].Definition;
            // Title code: New gets 40105001, Existing and ExistenceType value 3 get 40105002, any
            // other type gets 40105004.
            int excode = 40105004;
            if (titleType == AppComHelper.ExistenceType.Existing || titleType == (AppComHelper.ExistenceType)3)
            {
              excode = 40105002;
            }
            if (titleType == AppComHelper.ExistenceType.New)
            {
              excode = 40105001;
            }
            AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Unknown, definition);
            MPLF.CreateObjectTitle(this.hMap, hSite, excode, semantic, lineTitle);
            ++progressBar.Value;
          }
          for (int i = 0; i < points.Count; ++i)
          {
            string definition = points[i].Definition;
            AppComHelper.PointType type = points[i].Type;
            AppComHelper.DOUBLEPOINT point = points[i].Point;
            AppComHelper.DOUBLEPOINT defPoint = points[i].DefPoint;
            // Point code: Pzu 40102001, Existing 40102002, others 40102003. Label code: Pzu
            // 40101003, Existing or Geodesic 40104002, others 40104001.
            int excode1 = 40102003;
            if (type == AppComHelper.PointType.Existing)
            {
              excode1 = 40102002;
            }
            if (type == AppComHelper.PointType.Pzu)
            {
              excode1 = 40102001;
            }

            int excode2 = 40104001;
            if (type == AppComHelper.PointType.Existing || type == AppComHelper.PointType.Geodesic)
            {
              excode2 = 40104002;
            }
            if (type == AppComHelper.PointType.Pzu)
            {
              excode2 = 40101003;
            }

            // The label is created first, as a zero-length edge at DefPoint, because its return
            // value is stored on the point as the RhCopyObj semantic. Swapping the two calls would
            // leave the point without that value.
            AppComHelper.EDGE edge = new AppComHelper.EDGE(defPoint, defPoint);
            AppComHelper.SEMANTIC semantic1 = new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Unknown, definition);
            int rhCopyObj = MPLF.CreateObjectTitle(this.hMap, hSite, excode2, semantic1, edge);
            ++progressBar.Value;
            AppComHelper.SEMANTIC semantic2 = new AppComHelper.SEMANTIC(AppComHelper.SemanticType.RhCopyObj, rhCopyObj);
            AppComHelper.SEMANTIC[] semantics = new AppComHelper.SEMANTIC[2]
            {
                            semantic1,
                            semantic2
            };
            MPLF.CreateObjectPoint(this.hMap, hSite, excode1, semantics, point, -1);
            ++progressBar.Value;
          }
          for (int i = 0; i < listEdge.Count; ++i)
          {
            AppComHelper.EdgeType type = listEdge[i].Type;
            if (type != AppComHelper.EdgeType.Remove)
            {
              AppComHelper.EDGE _edge = listEdge[i].Edge;
              // Edge code: New 40103001, Existing 40103002, Pzu 40103004, and 40103003 for the
              // rest.
              int excode = 40103003;
              if (type == AppComHelper.EdgeType.Existing)
              {
                excode = 40103002;
              }
              if (type == AppComHelper.EdgeType.New)
              {
                excode = 40103001;
              }
              if (type == AppComHelper.EdgeType.Pzu)
              {
                excode = 40103004;
              }
              MPLF.CreateObjectLine(this.hMap, hSite, excode, null, _edge.Points, -1);
              ++progressBar.Value;
            }
          }
          // For WorkTypeMP values 4 and 7, each structure from MSF.Intersection gets a 40105002
          // title at its centre. Element 1 of the returned array must be the Dictionary of
          // intersections; anything else fails the cast and the catch block discards the site.
          if (ground.WT == (AppComHelper.WorkTypeMP)4 || ground.WT == (AppComHelper.WorkTypeMP)7)
          {
            object[] objArray = MSF.Intersection(ground);
            if (objArray != null)
            {
              foreach (KeyValuePair<string, AppComHelper.MSF.ClassIntersection> keyValuePair in (Dictionary<string, AppComHelper.MSF.ClassIntersection>)objArray[1])
              {
                foreach (AppComHelper.MSF.ClassSructure structure in keyValuePair.Value.Structures)
                {
                  AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Unknown, structure.Definition);
                  AppComHelper.EDGE _edge = new AppComHelper.EDGE(structure.Centre, structure.Centre);
                  MPLF.CreateObjectTitle(this.hMap, hSite, 40105002, semantic, _edge);
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // On failure the partly built site is closed and hSite is zeroed, so false is returned,
        // and the closed sites are reopened.
        if (hSite != 0)
        {
          MapAccess.mapCloseSiteForMap(this.hMap, hSite);
        }
        hSite = 0;
        MPLF.OpenSiteForMap(this.hMap, maps);
        MSF.WriteError("CreateDraftMP", ex, false);
      }
      if (hSite != 0)
      {
        // The site, the name "draft" and the array of closed sites go to SetDraftsSetting,
        // together with draft for the panel.
        SetDraftsSetting(hSite, "draft", maps, AppComHelper.VP.Ground, draft);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Создание схемы расположения для МП
    /// </summary>
    /// <param name="ground">Объект КПТ</param>
    /// <returns>Результат операции</returns>
    public bool CreateSchemaMP(MainDll.MP.ClassGround ground)
    {
      // siteEmpty is the new schema site and siteFull is draft.sit reopened as the source. Both
      // are closed if anything throws.
      int siteEmpty = 0;
      int siteFull = 0;
      try
      {
        int result = 0;
        // The choice form appears only when a schema already exists; otherwise result stays 0 and
        // a new schema is built. Unlike the drawing, the main map's other sites are not closed
        // here.
        if (ground.Schema != null && !ground.Schema.Empty)
        {
          using (FrmSelectOp frmSelectOp = new FrmSelectOp(new Size(), -1, "Схема"))
          {
            if (frmSelectOp.ShowDialog() == DialogResult.OK)
            {
              result = frmSelectOp.result;
            }
            else
            {
              return false;
            }
          }
        }
				string sitePath = MSF.TempPath + "schema.sit";
				string rscPath = MapAccess.netGetMapPath(hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(hMap, hMap));

				// result 1 reuses the saved schema. If saving or opening fails, a new one is
				// built.
				if (result == 1)
				{
					if (ground.Schema.SaveFile(MSF.TempPath, 0))
						siteEmpty = MapAccess.mapOpenSiteForMap(hMap, sitePath, 0);
				}

				if (siteEmpty == 0)
        {
          if (enginer.X509Cert == null)
          {
            return false;
          }
          // A new schema needs the drawing: MSF.Ground.Draft, not the ground argument, is written
          // to TempPath so that draft.sit can be opened below. A missing, empty or unsaved drawing
          // throws.
          if (MSF.Ground.Draft == null || MSF.Ground.Draft.Empty || !MSF.Ground.Draft.SaveFile(MSF.TempPath, 0))
          {
            throw new Exception("Ошибка файлов \"Чертежа\"");
          }

          CREATESITE info = new CREATESITE();
          info.Length = Marshal.SizeOf(typeof(CREATESITE));
          info.MapName = "schema";
          info.MapType = MAPTYPE.LARGESCALE;
          info.MaterialProjection = 0;
          info.Scale = MapAccess.mapGetMapScale(this.hMap);
          info.FirstMainParallel = 0.0;
          info.SecondMainParallel = 0.0;
          info.AxisMeridian = 0.0;
          info.MainPointParallel = 0.0;
          if (enginer.X509Cert == null)
          {
            return false;
          }
          siteEmpty = MapAccess.mapCreateAndAppendSite(hMap, sitePath, rscPath, ref info);
          if (siteEmpty == 0)
          {
            throw new Exception("Ошибка создания \"Схемы\"");
          }
          siteFull = MapAccess.mapOpenSiteForMap(this.hMap, MSF.TempPath + "draft.sit", 0);
          if (siteFull == 0)
          {
            throw new Exception("Ошибка \"Чертежа\"");
          }

          List<AppComHelper.TitleDraft> list = new List<AppComHelper.TitleDraft>();
          if (ground.Parcels != null)
          {
            foreach (ClassParcel classParcel in ground.Parcels)
            {
              // One title per distinct cadastral block, placed at the top-left corner of the
              // parcel's frame. A block shorter than 12 characters, or whose characters 7 to 12
              // are 000000, gets no title. Blocks already listed are not repeated, so the first
              // parcel of a block decides where its title goes.
              if (!string.IsNullOrEmpty(classParcel.CadastralBlock) && classParcel.CadastralBlock.Length >= 12 && classParcel.CadastralBlock.Substring(6, 6) != "000000")
              {
                DOUBLEPOINT topLeft = classParcel.Border.Frame.TopLeft();
                AppComHelper.TitleDraft titleDraft = new AppComHelper.TitleDraft(classParcel.CadastralBlock, AppComHelper.ExistenceType.Existing, new AppComHelper.EDGE(topLeft, topLeft), 0);
                bool found = false;
                foreach (AppComHelper.TitleDraft title in list)
                {
                  if (title.Definition == titleDraft.Definition)
                  {
                    found = true;
                  }
                }
                if (!found)
                {
                  list.Add(titleDraft);
                }
              }
            }
          }
          if (list.Count > 0)
          {
            for (int i = 0; i < list.Count; ++i)
            {
              AppComHelper.EDGE lineTitle = list[i].LineTitle;
              string definition = list[i].Definition;
              int excode = 40105002;
              AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Unknown, definition);
              MPLF.CreateObjectTitle(hMap, siteEmpty, excode, semantic, lineTitle);
            }
          }
          // First copy: every line object of the drawing is read into a buffer of its record
          // length and put into the schema site as a raw record. Each copy's handle is freed at
          // once.
          int context = MapAccess.mapCreateSiteSelectContext(hMap, siteFull);
          int hObj = MapAccess.mapCreateSiteObject(hMap, siteFull, KIND.IDDOUBLE2, 0);
          try
          {
            MapAccess.mapSelectLocal(context, OBJLOCAL.ALL, 0);
            MapAccess.mapSelectLocal(context, OBJLOCAL.LINE, 1);
            for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(this.hMap, siteFull, hObj, context, seekType) != 0; seekType = SEEKTYPE.NEXT)
            {
              byte[] blob = new byte[MapAccess.mapGetObjectRecordLength(hObj)];
              MapAccess.mapGetObjectRecord(hObj, blob, blob.Length);
              int hCopy = MapAccess.mapPutObjectRecord(this.hMap, siteEmpty, blob, blob.Length, 0);
              MapAccess.mapFreeObject(hCopy);
            }
          }
          finally
          {
            MapAccess.mapFreeObject(hObj);
            MapAccess.mapDeleteSelectContext(context);
          }
          // Second copy: titles of layer OPISANIE with codes 40105001, 40105002 or 40105004, the
          // title codes CreateDraftMP writes.
          context = MPLF.CreateSiteSelectContext(this.hMap, siteFull, OBJLOCAL.TITLE, "OPISANIE");
          hObj = MapAccess.mapCreateSiteObject(hMap, siteFull, KIND.IDDOUBLE2, 0);
          try
          {
            for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(this.hMap, siteFull, hObj, context, seekType) != 0; seekType = SEEKTYPE.NEXT)
            {
              if (MapAccess.mapObjectExcode(hObj) == 40105001 || MapAccess.mapObjectExcode(hObj) == 40105002 || MapAccess.mapObjectExcode(hObj) == 40105004)
              {
                byte[] blob = new byte[MapAccess.mapGetObjectRecordLength(hObj)];
                MapAccess.mapGetObjectRecord(hObj, blob, blob.Length);
                int hCopy = MapAccess.mapPutObjectRecord(this.hMap, siteEmpty, blob, blob.Length, 0);
                MapAccess.mapFreeObject(hCopy);
              }
            }
          }
          finally
          {
            MapAccess.mapFreeObject(hObj);
            MapAccess.mapDeleteSelectContext(context);
          }
          // Once both copies are done, the drawing's site is closed and its temporary files are
          // deleted.
          MapAccess.mapCloseSiteForMap(hMap, siteFull);
          MPLF.MapDeleteFile(MSF.TempPath, "draft");
        }
      }
      catch (Exception ex)
      {
        if (siteEmpty != 0)
        {
          MapAccess.mapCloseSiteForMap(hMap, siteEmpty);
        }
        siteEmpty = 0;
        if (siteFull != 0)
        {
          MapAccess.mapCloseSiteForMap(hMap, siteFull);
        }
        siteFull = 0;
        MSF.WriteError("CreateSchemaMP", ex, false);
      }
      if (siteEmpty != 0)
      {
        SetDraftsSetting(siteEmpty, "schema", null, AppComHelper.VP.Ground, null);
        return true;
      }
      return false;
    }

    public bool CreateGeodesicMP(MainDll.MP.ClassGround ground)
    {
      // Up to three sites can be open at once: the new geodesic site, the SGP map (siteFull) and
      // the drawing (siteDraft). maps holds the main map's closed sites.
      int siteEmpty = 0;
      int siteFull = 0;
      int siteDraft = 0;
      object[] maps = null;
      try
      {
        int result = 0;
        // The existing geodesic sheet is read from MSF.Ground; the steps after the form use the
        // ground argument.
        if (MSF.Ground.Geodesic != null && !MSF.Ground.Geodesic.Empty)
        {
          using (FrmSelectOp frmSelectOp = new FrmSelectOp(new Size(), -1, "СГП"))
          {
            if (frmSelectOp.ShowDialog() == DialogResult.OK)
            {
              result = frmSelectOp.result;
            }
            else
            {
              return false;
            }
          }
        }

        // Unlike CreateSchemaMP, the main map's other sites are closed here, and on success their
        // array is passed on to SetDraftsSetting.
        maps = MPLF.CloseSiteForMap(hMap);
				string sitePath = MSF.TempPath + "geodesic.sit";
				string rscPath = MapAccess.netGetMapPath(this.hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(this.hMap, this.hMap));

				if (result == 1)
				{
					if (MSF.Ground.Geodesic.SaveFile(MSF.TempPath, 0))
						siteEmpty = MapAccess.mapOpenSiteForMap(hMap, sitePath, 0);
				}

				if (siteEmpty == 0)
        {
          if (enginer.X509Cert == null)
          {
            return false;
          }
          if (MSF.Ground.Draft == null || MSF.Ground.Draft.Empty || !MSF.Ground.Draft.SaveFile(MSF.TempPath, 0))
          {
            throw new Exception("Ошибка файлов \"Чертежа\"");
          }

          CREATESITE info = new CREATESITE();
          info.Length = Marshal.SizeOf(typeof(CREATESITE));
          info.MapName = "geodesic";
          info.MapType = MAPTYPE.LARGESCALE;
          info.MaterialProjection = 0;
          info.Scale = MapAccess.mapGetMapScale(this.hMap);
          info.FirstMainParallel = 0.0;
          info.SecondMainParallel = 0.0;
          info.AxisMeridian = 0.0;
          info.MainPointParallel = 0.0;
          if (enginer.X509Cert == null)
          {
            return false;
          }
          siteEmpty = MapAccess.mapCreateAndAppendSite(this.hMap, sitePath, rscPath, ref info);
          if (siteEmpty == 0)
          {
            throw new Exception("Ошибка создания \"СГП\"");
          }

          DialogResult dialogResult = DialogResult.No;
          // The schematic question is asked only when the SCHEMA setting converts to 1; otherwise
          // the full variant (No) is used.
          if (MSF.ConvertToInt32(MSF.GetSetting("SCHEMA")) == 1)
          {
            dialogResult = MessageBox.Show("Отобразить объект схематично?\nДа - схематично; \nНет - полностью; \n", "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
          }

          List<AppComHelper.EDGE> listEdge = new List<AppComHelper.EDGE>();
          AppComHelper.EDGE edge = new AppComHelper.EDGE();
          // _Lenght starts at 100000.0 as a marker and falls to the shortest distance from a
          // survey point to a target. If it is still 100000.0 afterwards, no target was found.
          double _Lenght = 100000.0;
          // Full variant: the whole drawing is copied into the new site first; then the drawing's
          // site is closed and its files deleted.
          if (dialogResult == DialogResult.No)
          {
            siteDraft = MapAccess.mapOpenSiteForMap(this.hMap, MSF.TempPath + "draft.sit", 0);

            if (siteDraft == 0)
            {
              throw new Exception("Ошибка \"Чертежа\"");
            }

            int context = MapAccess.mapCreateSiteSelectContext(this.hMap, siteDraft);
            int hObj = MapAccess.mapCreateSiteObject(this.hMap, siteDraft, KIND.IDDOUBLE2, 0);
            try
            {
              for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(this.hMap, siteDraft, hObj, context, seekType) != 0; seekType = SEEKTYPE.NEXT)
              {
                byte[] blob = new byte[MapAccess.mapGetObjectRecordLength(hObj)];
                MapAccess.mapGetObjectRecord(hObj, blob, blob.Length);
                int hCopy = MapAccess.mapPutObjectRecord(this.hMap, siteEmpty, blob, blob.Length, 0);
                MapAccess.mapFreeObject(hCopy);
              }
            }
            finally
            {
              MapAccess.mapFreeObject(hObj);
              MapAccess.mapDeleteSelectContext(context);
            }
            MapAccess.mapCloseSiteForMap(this.hMap, siteDraft);
            siteDraft = 0;
            MPLF.MapDeleteFile(MSF.TempPath, "draft");
          }

          // Base layer: a saved SGP map is copied object by object. Without one, the ground's
          // geodesic points are drawn directly.
          if (ground.SGP != null && !ground.SGP.Empty)
          {
            siteFull = MapAccess.mapOpenSiteForMap(this.hMap, ground.SGP.FileName, 0);

            if (siteFull == 0)
            {
              throw new Exception("Ошибка \"Карты ГП\"");
            }

            int context = MapAccess.mapCreateSiteSelectContext(this.hMap, siteFull);
            int hObj = MapAccess.mapCreateSiteObject(this.hMap, siteFull, KIND.IDDOUBLE2, 0);
            try
            {
              for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(this.hMap, siteFull, hObj, context, seekType) != 0; seekType = SEEKTYPE.NEXT)
              {
                byte[] blob = new byte[MapAccess.mapGetObjectRecordLength(hObj)];
                MapAccess.mapGetObjectRecord(hObj, blob, blob.Length);
                int hCopy = MapAccess.mapPutObjectRecord(this.hMap, siteEmpty, blob, blob.Length, 0);
                MapAccess.mapFreeObject(hCopy);
              }
            }
            finally
            {
              MapAccess.mapFreeObject(hObj);
              MapAccess.mapDeleteSelectContext(context);
            }
            MapAccess.mapCloseSiteForMap(this.hMap, siteFull);
            siteFull = 0;
          }
          else if (ground.Geodesics != null)
          {
            DOUBLEPOINT doublepoint = new DOUBLEPOINT();
            foreach (MainDll.general.ClassGeodesic geodesic in ground.Geodesics)
            {
              int hObj1 = MapAccess.mapCreateSiteObject(this.hMap, siteEmpty, KIND.IDDOUBLE2, 0);
              try
              {
                MapAccess.mapAppendSemantic(hObj1, 9, geodesic.PName, byte.MaxValue);
                // Point code: a Strong point whose name contains "ОМЗ" gets 40120, other Strong
                // points get 40130, and the rest get 40110. GetGeoBasesFromMap and
                // AddGeoBasesFromMap read these same codes back.
                int excode = geodesic.Strong ? (geodesic.PName.Contains("ОМЗ") ? 40120 : 40130) : 40110;
                MapAccess.mapRegisterObject(hObj1, excode, OBJLOCAL.POINT);
                MapAccess.mapAppendPointPlane(hObj1, geodesic.Ord, 0);
                MapAccess.mapCommitObject(hObj1);
              }
              finally
              {
                MapAccess.mapFreeObject(hObj1);
              }
              // Name label: a 40101003 title spanning the PointInc(3, 3) and PointInc(3, 4)
              // offsets from the point, with the name as its text and in semantic 9, centred both
              // ways.
              int hObj2 = MapAccess.mapCreateSiteObject(this.hMap, siteEmpty, KIND.IDDOUBLE2, 1);
              try
              {
                MapAccess.mapAppendSemantic(hObj2, 9, geodesic.PName, byte.MaxValue);
                MapAccess.mapRegisterObject(hObj2, 40101003, OBJLOCAL.TITLE);
                MapAccess.mapAppendPointPlane(hObj2, geodesic.Ord.PointInc(3.0, 3.0), 0);
                MapAccess.mapAppendPointPlane(hObj2, geodesic.Ord.PointInc(3.0, 4.0), 0);
                MapAccess.netPutText(hObj2, geodesic.PName, 0);
                MapAccess.mapPutTextHorizontalAlign(hObj2, FA.CENTER, 0);
                MapAccess.mapPutTextVerticalAlign(hObj2, FA.MIDDLE, 0);
                MapAccess.mapCommitObject(hObj2);
              }
              finally
              {
                MapAccess.mapFreeObject(hObj2);
              }
              // Consecutive points are joined by 40220 lines, and doublepoint is Empty only before
              // the first point. Example: points A, B and C give lines A–B and B–C.
              if (!doublepoint.Empty)
              {
                int hObj3 = MapAccess.mapCreateSiteObject(this.hMap, siteEmpty, KIND.IDDOUBLE2, 0);
                try
                {
                  MapAccess.mapRegisterObject(hObj3, 40220, OBJLOCAL.LINE);
                  MapAccess.mapAppendPointPlane(hObj3, doublepoint, 0);
                  MapAccess.mapAppendPointPlane(hObj3, geodesic.Ord, 0);
                  MapAccess.mapCommitObject(hObj3);
                }
                finally
                {
                  MapAccess.mapFreeObject(hObj3);
                }
              }
              doublepoint = geodesic.Ord;
            }
          }
          // For each Survey point, targets are the Pzu points of every parcel and part border;
          // Existing points also count when WorkTypeMP is 9 or 10. Each target's distance is
          // compared with the shortest so far, and the full variant keeps all these edges.
          if (ground.Geodesics != null)
          {
            foreach (MainDll.general.ClassGeodesic geodesic1 in ground.Geodesics)
            {
              if (geodesic1.Survey)
              {
                DOUBLEPOINT ord = geodesic1.Ord;
                foreach (ClassParcel classParcel in ground.Parcels)
                {
                  if (!classParcel.Border.Empty)
                  {
                    foreach (ClassContour classContour in classParcel.Border.Contours)
                    {
                      foreach (ClassPolygon classPolygon in classContour.Polygons)
                      {
                        foreach (ClassPoint classPoint in classPolygon.Points)
                        {
                          if (classPoint.Type == AppComHelper.PointType.Pzu || (classPoint.Type == AppComHelper.PointType.Existing && (ground.WT == (AppComHelper.WorkTypeMP)9 || ground.WT == (AppComHelper.WorkTypeMP)10)))
                          {
                            AppComHelper.EDGE edge1 = new AppComHelper.EDGE(ord, classPoint.Coord);
                            if (edge1.Lenght < _Lenght)
                            {
                              _Lenght = edge1.Lenght;
                              edge = edge1;
                            }
                            if (dialogResult == DialogResult.No)
                            {
                              listEdge.Add(edge1);
                            }
                          }
                        }
                      }
                    }
                  }
                  foreach (ClassSubParcel classSubParcel in classParcel.SubParcels)
                  {
                    if (!classSubParcel.Border.Empty)
                    {
                      foreach (ClassContour classContour in classSubParcel.Border.Contours)
                      {
                        foreach (ClassPolygon classPolygon in classContour.Polygons)
                        {
                          foreach (ClassPoint classPoint in classPolygon.Points)
                          {
                            if (classPoint.Type == AppComHelper.PointType.Pzu || (classPoint.Type == AppComHelper.PointType.Existing && (ground.WT == (AppComHelper.WorkTypeMP)9 || ground.WT == (AppComHelper.WorkTypeMP)10)))
                            {
                              AppComHelper.EDGE edge1 = new AppComHelper.EDGE(ord, classPoint.Coord);
                              if (edge1.Lenght < _Lenght)
                              {
                                _Lenght = edge1.Lenght;
                                edge = edge1;
                              }
                              if (dialogResult == DialogResult.No)
                              {
                                listEdge.Add(edge1);
                              }
                            }
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
          // Schematic variant: only the shortest edge is drawn, and a 40063000 point marks its
          // target end, point2.
          if (dialogResult == DialogResult.Yes)
          {
            listEdge.Add(edge);
            int hObj = MapAccess.mapCreateSiteObject(this.hMap, siteEmpty, KIND.IDDOUBLE2, 1);
            try
            {
              DOUBLEPOINT drawingp = edge.point2;
              MapAccess.mapRegisterObject(hObj, 40063000, OBJLOCAL.POINT);
              MapAccess.mapAppendPointPlane(hObj, drawingp, 0);
              MapAccess.mapCommitObject(hObj);
            }
            finally
            {
              MapAccess.mapFreeObject(hObj);
            }
          }
          // Each kept edge becomes a 40230 line from the survey point to the target.
          if (listEdge.Count > 0)
          {
            foreach (AppComHelper.EDGE edge2 in listEdge)
            {
              int hObj = MapAccess.mapCreateSiteObject(this.hMap, siteEmpty, KIND.IDDOUBLE2, 0);
              try
              {
                MapAccess.mapRegisterObject(hObj, 40230, OBJLOCAL.LINE);
                MapAccess.mapAppendPointPlane(hObj, edge2.point1, 0);
                MapAccess.mapAppendPointPlane(hObj, edge2.point2, 0);
                MapAccess.mapCommitObject(hObj);
              }
              finally
              {
                MapAccess.mapFreeObject(hObj);
              }
            }
          }
          // The shortest distance is labelled next to the target, from offset (2, 2) to (2, 3),
          // with two decimals in the current culture. Example: 8.746 shows as 8.75.
          if (_Lenght != 100000.0)
          {
            int hObj = MapAccess.mapCreateSiteObject(this.hMap, siteEmpty, KIND.IDDOUBLE2, 1);
            try
            {
              DOUBLEPOINT drawingp = edge.point2;
              MapAccess.mapAppendSemantic(hObj, 9, _Lenght.ToString("F2"), byte.MaxValue);
              MapAccess.mapRegisterObject(hObj, 40105002, OBJLOCAL.TITLE);
              MapAccess.mapAppendPointPlane(hObj, drawingp.X + 2.0, drawingp.Y + 2.0, 0);
              MapAccess.mapAppendPointPlane(hObj, drawingp.X + 2.0, drawingp.Y + 3.0, 0);
              MapAccess.netPutText(hObj, _Lenght.ToString("F2"), 0);
              MapAccess.mapPutTextHorizontalAlign(hObj, FA.CENTER, 0);
              MapAccess.mapPutTextVerticalAlign(hObj, FA.MIDDLE, 0);
              MapAccess.mapCommitObject(hObj);
            }
            finally
            {
              MapAccess.mapFreeObject(hObj);
            }
          }
          else
          {
            // No target was found: every site opened here is closed, the main map's sites are
            // reopened, and a message asks for the analytic method. siteEmpty is 0, so false is
            // returned.
            if (siteFull != 0)
            {
              MapAccess.mapCloseSiteForMap(this.hMap, siteFull);
            }
            siteFull = 0;
            if (siteEmpty != 0)
            {
              MapAccess.mapCloseSiteForMap(this.hMap, siteEmpty);
            }
            siteEmpty = 0;
            if (siteDraft != 0)
            {
              MapAccess.mapCloseSiteForMap(this.hMap, siteDraft);
            }
            siteDraft = 0;
            MPLF.OpenSiteForMap(hMap, maps);
            MSF.logWriter("На СГП отсутствуют новые или уточненные точки, выберите метод определения \"Аналитический\"", true);
          }
        }
      }
      catch (Exception ex)
      {
        if (siteFull != 0)
        {
          MapAccess.mapCloseSiteForMap(this.hMap, siteFull);
        }
        siteFull = 0;
        if (siteEmpty != 0)
        {
          MapAccess.mapCloseSiteForMap(this.hMap, siteEmpty);
        }
        siteEmpty = 0;
        if (siteDraft != 0)
        {
          MapAccess.mapCloseSiteForMap(this.hMap, siteDraft);
        }
        siteDraft = 0;
        MPLF.OpenSiteForMap(this.hMap, maps);
        MSF.WriteError("CreateGeodesicMP", ex, false);
      }
      if (siteEmpty != 0)
      {
        SetDraftsSetting(siteEmpty, "geodesic", maps, AppComHelper.VP.Ground, null);
        return true;
      }
      return false;
    }

    public bool CreateRedistribution(MainDll.MP.ClassGround ground)
    {
      // Builds or reopens other.sit, which holds the drawing's lines and titles plus titles for
      // intersecting structures. It follows the same result, certificate and cleanup rules as
      // CreateGeodesicMP.
      int siteEmpty = 0;
      int siteFull = 0;
      object[] maps = null;
      try
      {
        int result = 0;
        if (MSF.Ground.Redistribution != null && !MSF.Ground.Redistribution.Empty)
        {
          using (FrmSelectOp frmSelectOp = new FrmSelectOp(new Size(), -1, "Перераспределение"))
          {
            if (frmSelectOp.ShowDialog() == DialogResult.OK)
            {
              result = frmSelectOp.result;
            }
            else
            {
              return false;
            }
          }
        }

        maps = MPLF.CloseSiteForMap(hMap);
				string sitePath = MSF.TempPath + "other.sit";
				string rscPath = MapAccess.netGetMapPath(this.hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(this.hMap, this.hMap));

				if (result == 1)
				{
					if (MSF.Ground.Redistribution.SaveFile(MSF.TempPath, 0))
						siteEmpty = MapAccess.mapOpenSiteForMap(hMap, sitePath, 0);
				}

				if (siteEmpty == 0)
        {
          if (ground.Engine.X509Cert == null)
          {
            return false;
          }
          // The drawing always comes from MSF.Ground.Draft. It must be saved to TempPath so that
          // draft.sit can be opened as the source.
          if (MSF.Ground.Draft == null || MSF.Ground.Draft.Empty || !MSF.Ground.Draft.SaveFile(MSF.TempPath, 0))
          {
            throw new Exception("Ошибка файлов \"Чертежа\"");
          }
          siteFull = MapAccess.mapOpenSiteForMap(this.hMap, MSF.TempPath + "draft.sit", 0);
          if (siteFull == 0)
          {
            throw new Exception("Ошибка \"Чертежа\"");
          }
          CREATESITE info = new CREATESITE();
          info.Length = Marshal.SizeOf(typeof(CREATESITE));
          info.MapName = "other";
          info.MapType = MAPTYPE.LARGESCALE;
          info.MaterialProjection = 0;
          info.Scale = MapAccess.mapGetMapScale(this.hMap);
          info.FirstMainParallel = 0.0;
          info.SecondMainParallel = 0.0;
          info.AxisMeridian = 0.0;
          info.MainPointParallel = 0.0;
          if (enginer.X509Cert == null)
          {
            return false;
          }
          siteEmpty = MapAccess.mapCreateAndAppendSite(hMap, sitePath, rscPath, ref info);
          if (siteEmpty == 0)
          {
            throw new Exception("Ошибка создания \"Перераспределение\"");
          }
          // Copies the drawing's OPISANIE lines, then its titles with the three drawing title
          // codes, record by record, into the new site.
          int context = MPLF.CreateSiteSelectContext(this.hMap, siteFull, OBJLOCAL.LINE, "OPISANIE");
          int hObj = MapAccess.mapCreateSiteObject(this.hMap, siteFull, KIND.IDDOUBLE2, 0);
          object[] objArray;
          try
          {
            for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(this.hMap, siteFull, hObj, context, seekType) != 0; seekType = SEEKTYPE.NEXT)
            {
              byte[] blob = new byte[MapAccess.mapGetObjectRecordLength(hObj)];
              MapAccess.mapGetObjectRecord(hObj, blob, blob.Length);
              int hCopy = MapAccess.mapPutObjectRecord(this.hMap, siteEmpty, blob, blob.Length, 0);
              MapAccess.mapFreeObject(hCopy);
            }
          }
          finally
          {
            MapAccess.mapFreeObject(hObj);
            MapAccess.mapDeleteSelectContext(context);
          }
          context = MPLF.CreateSiteSelectContext(this.hMap, siteFull, OBJLOCAL.TITLE, "OPISANIE");
          hObj = MapAccess.mapCreateSiteObject(this.hMap, siteFull, KIND.IDDOUBLE2, 0);
          try
          {
            for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(this.hMap, siteFull, hObj, context, seekType) != 0; seekType = SEEKTYPE.NEXT)
            {
              if (MapAccess.mapObjectExcode(hObj) == 40105001 || MapAccess.mapObjectExcode(hObj) == 40105002 || MapAccess.mapObjectExcode(hObj) == 40105004)
              {
                byte[] blob = new byte[MapAccess.mapGetObjectRecordLength(hObj)];
                MapAccess.mapGetObjectRecord(hObj, blob, blob.Length);
                int hCopy = MapAccess.mapPutObjectRecord(this.hMap, siteEmpty, blob, blob.Length, 0);
                MapAccess.mapFreeObject(hCopy);
              }
            }
          }
          finally
          {
            MapAccess.mapFreeObject(hObj);
            MapAccess.mapDeleteSelectContext(context);
          }
          MapAccess.mapCloseSiteForMap(this.hMap, siteFull);
          MPLF.MapDeleteFile(MSF.TempPath, "draft");
          // Then adds a 40105002 title at the centre of each intersecting structure from
          // MSF.Intersection. Unlike the drawing, this does not depend on the work type.
          objArray = MSF.Intersection(ground);
          if (objArray != null)
          {
            foreach (KeyValuePair<string, AppComHelper.MSF.ClassIntersection> keyValuePair in (Dictionary<string, AppComHelper.MSF.ClassIntersection>)objArray[1])
            {
              foreach (AppComHelper.MSF.ClassSructure structure in keyValuePair.Value.Structures)
              {
                AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Unknown, structure.Definition);
                AppComHelper.EDGE _edge = new AppComHelper.EDGE(structure.Centre, structure.Centre);
                MPLF.CreateObjectTitle(this.hMap, siteEmpty, 40105002, semantic, _edge);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        if (siteEmpty != 0)
        {
          MapAccess.mapCloseSiteForMap(hMap, siteEmpty);
        }
        siteEmpty = 0;
        if (siteFull != 0)
        {
          MapAccess.mapCloseSiteForMap(hMap, siteFull);
        }
        siteFull = 0;
        MPLF.OpenSiteForMap(hMap, maps);
        MSF.WriteError("CreateRedistribution", ex, false);
      }
      if (siteEmpty != 0)
      {
        SetDraftsSetting(siteEmpty, "other", maps, AppComHelper.VP.Ground, null);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Создание СРЗУ на КПТ
    /// </summary>
    /// <param name="ground">Объект КПТ</param>
    /// <returns>Результат операции</returns>
    public bool CreateSRZUonKPT(MainDll.MP.ClassGround ground)
    {
      // Builds or reopens srzuOnKPT.sit, holding one object per parcel and part from
      // ground.GetParcels(1) whose border is specified. The main map's other sites stay open, and
      // null is passed on for maps.
      int siteEmpty = 0;
      try
      {
        int result = 0;
        if (ground.SRZUonKPT != null && !ground.SRZUonKPT.Empty)
        {
          // The form gets state 1 here, where the schema methods pass -1.
          using (FrmSelectOp frmSelectOp = new FrmSelectOp(new Size(), 1, "СРЗУ на КПТ"))
          {
            if (frmSelectOp.ShowDialog() == DialogResult.OK)
            {
              result = frmSelectOp.result;
            }
            else
            {
              return false;
            }
          }
        }
				string sitePath = MSF.TempPath + "srzuOnKPT.sit";
				string rscPath = MapAccess.netGetMapPath(this.hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(hMap, hMap));

				if (result == 1)
				{
					if (ground.SRZUonKPT.SaveFile(MSF.TempPath, 0))
						siteEmpty = MapAccess.mapOpenSiteForMap(this.hMap, sitePath, 0);
				}

				if (siteEmpty == 0)
        {
          if (enginer.X509Cert == null)
          {
            return false;
          }
          CREATESITE info = new CREATESITE();
          info.Length = Marshal.SizeOf(typeof(CREATESITE));
          info.MapName = "srzuOnKPT";
          info.MapType = MAPTYPE.LARGESCALE;
          info.MaterialProjection = 0;
          info.Scale = MapAccess.mapGetMapScale(this.hMap);
          info.FirstMainParallel = 0.0;
          info.SecondMainParallel = 0.0;
          info.AxisMeridian = 0.0;
          info.MainPointParallel = 0.0;
          if (enginer.X509Cert == null)
          {
            return false;
          }

          siteEmpty = MapAccess.mapCreateAndAppendSite(hMap, sitePath, rscPath, ref info);
          if (siteEmpty == 0)
          {
            throw new Exception("Ошибка создания \"Схемы\"");
          }
          
          if (ground.Parcels != null)
          {
            foreach (ClassParcel parcel in ground.GetParcels(1))
            {
              if (parcel.BorderSpecified)
              {
                DOUBLEPOINT centre = parcel.Border.Frame.Centre;
                // For WorkTypeMP 4, 5, 6 and 7 the label is the cadastral block followed by the
                // definition; for other work types it is the definition alone.
                string str = ground.WT == (AppComHelper.WorkTypeMP)5 ||
                  ground.WT == (AppComHelper.WorkTypeMP)4 ||
                  ground.WT == (AppComHelper.WorkTypeMP)7 ||
                  ground.WT == (AppComHelper.WorkTypeMP)6 ? parcel.CadastralBlock + parcel.Definition : parcel.Definition;

                List<AppComHelper.SEMANTIC> semantics = new List<AppComHelper.SEMANTIC>();
                semantics.Add(new AppComHelper.SEMANTIC(AppComHelper.SemanticType.TypeObject, AppComHelper.ObjType.ZUDefinition));
                semantics.Add(new AppComHelper.SEMANTIC(AppComHelper.SemanticType.CadNum, str));
								// Written into siteEmpty with draftDef true. ZUDefinition objects
								// get no contour index, because CreateObjectOnPlan numbers only
								// cadastral types.
								CreateObjectOnPlan(hMap, siteEmpty, parcel.Border, semantics, true);
              }
              // Parts are written even when their parcel's own border is not specified.
              foreach (ClassSubParcel subParcel in parcel.SubParcels)
              {
                if (subParcel.BorderSpecified)
                {
                  List<AppComHelper.SEMANTIC> semantics = new List<AppComHelper.SEMANTIC>();
                  semantics.Add(new AppComHelper.SEMANTIC(AppComHelper.SemanticType.TypeObject, AppComHelper.ObjType.ZUDefinition));
                  semantics.Add(new AppComHelper.SEMANTIC(AppComHelper.SemanticType.CadNum, subParcel.FullDefinition));
                  CreateObjectOnPlan(hMap, siteEmpty, subParcel.Border, semantics, true);
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        if (siteEmpty != 0)
        {
          MapAccess.mapCloseSiteForMap(hMap, siteEmpty);
        }
        siteEmpty = 0;
        MSF.WriteError("CreateSRZUonKPT", ex, false);
      }
      if (siteEmpty != 0)
      {
        SetDraftsSetting(siteEmpty, "srzuOnKPT", null, AppComHelper.VP.Ground, null);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Создание чертежа ТП
    /// </summary>
    /// <param name="techPlan">Технический план</param>
    /// <param name="progressBar">Индикатор выполнения</param>
    /// <returns>Результат операции</returns>
    public bool CreateDraftTP(MainDll.TP.ClassTP techPlan, ProgressBar progressBar)
    {
      // Technical-plan drawing, built like CreateDraftMP but with square contours as an extra
      // group. The form, draftState and site-name rules are the same, and result 2 saves
      // MSF.TechPlan.
      int siteEmpty = 0;
      object[] maps = null;
      DraftMP draft = null;
      try
      {
				MainDll.general.ClassMap map = techPlan.Draft;

				int result = 0;
        int scale = 500;
        int paperSize = 0;
        int paperOrientation = 0;
        draft = new DraftMP(techPlan);
        DFrame frame = techPlan.Frame;
				Size size = new Size(Convert.ToInt32(frame.Width * 1200.0), Convert.ToInt32(frame.Height * 1200.0));
        int draftState = 0;

				if (map != null && !map.Empty)
				{
					if (techPlan.IsChange)
						draftState = 2;
					else
						draftState = 1;
				}

				using (FrmSelectOp frmSelectOp = new FrmSelectOp(size, draftState, "Чертеж"))
        {
          if (frmSelectOp.ShowDialog() == DialogResult.OK)
          {
            result = frmSelectOp.result;
            scale = frmSelectOp.scale;
            paperSize = (int)frmSelectOp.paperSize;
            paperOrientation = (int)frmSelectOp.paperOrientation;
          }
          else
          {
            return false;
          }
        }

        // result 2 recalculates the drawing, stores point types on MSF.TechPlan, saves it, and
        // returns false without building a site.
        if (result == 2 && draft != null)
        {
          draft.CreateDraftTP(scale, progressBar);
          MSF.TechPlan.SetPointType(draft.PointNT);

          MSF.TechPlan.Save();
          return false;
        }

        maps = MPLF.CloseSiteForMap(this.hMap);
				string sitePath = MSF.TempPath + "draft.sit";
				string rscPath = MapAccess.netGetMapPath(this.hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(this.hMap, this.hMap));

				if (result == 1)
				{
					if (map.SaveFile(MSF.TempPath, 0))
						siteEmpty = MapAccess.mapOpenSiteForMap(this.hMap, sitePath, 0);
				}

				if (siteEmpty == 0)
        {
          if (enginer.X509Cert == null)
          {
            return false;
          }
          draft.CreateDraftTP(scale, progressBar);
          List<AppComHelper.PointDraft> points = draft.PointNT.Values.ToList();
          List<AppComHelper.EdgeDraft> listEdge = draft.ListEdge;
          List<AppComHelper.SquareDraft> listSquare = draft.ListSquare;
          List<AppComHelper.TitleDraft> listTitle = draft.ListTitle;
          CREATESITE info = new CREATESITE();
          info.Length = Marshal.SizeOf(typeof(CREATESITE));
          info.MapName = string.Format("{0}_{1}_{2}", scale, paperSize, paperOrientation);
          info.MapType = MAPTYPE.LARGESCALE;
          info.MaterialProjection = 0;
          info.Scale = MapAccess.mapGetMapScale(this.hMap);
          info.FirstMainParallel = 0.0;
          info.SecondMainParallel = 0.0;
          info.AxisMeridian = 0.0;
          info.MainPointParallel = 0.0;
          if (enginer.X509Cert == null)
          {
            return false;
          }
          siteEmpty = MapAccess.mapCreateAndAppendSite(this.hMap, sitePath, rscPath, ref info);
          if (siteEmpty == 0)
          {
            throw new Exception("Ошибка создания \"Чертежа\"");
          }
          progressBar.Minimum = 0;
          progressBar.Value = 0;
          // Progress counts titles, two steps per point, edges and squares. Remove items and null
          // squares do not advance it.
          progressBar.Maximum = listTitle.Count + points.Count * 2 + listEdge.Count + listSquare.Count;
          
          for (int i = 0; i < listTitle.Count; ++i)
          {
            AppComHelper.ExistenceType titleType = listTitle[i].TitleType;
            AppComHelper.EDGE lineTitle = listTitle[i].LineTitle;
            string definition = listTitle[i].Definition;
            int excode = 40105004;
            // Only New and Existing titles get their own codes here. Any other ExistenceType,
            // value 3 included, gets 40105004.
            if (titleType == AppComHelper.ExistenceType.Existing)
            {
              excode = 40105002;
            }
            if (titleType == AppComHelper.ExistenceType.New)
            {
              excode = 40105001;
            }
            AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Unknown, definition);
            MPLF.CreateObjectTitle(this.hMap, siteEmpty, excode, semantic, lineTitle);
            ++progressBar.Value;
          }

          
          for (int i = 0; i < points.Count; ++i)
          {
            string Definition = points[i].Definition;
            DOUBLEPOINT Point = points[i].Point;
            DOUBLEPOINT DefPoint = points[i].DefPoint;
            AppComHelper.PointType Type = points[i].Type;

            int excode1 = 40102003;
            if(Type == AppComHelper.PointType.Existing)
              excode1 = 40102002;
            if (Type == AppComHelper.PointType.Pzu)
              excode1 = 40102001;

            // Points and labels are created independently here, and no RhCopyObj link is stored,
            // unlike in CreateDraftMP.
            MPLF.CreateObjectPoint(hMap, siteEmpty, excode1, new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Unknown, Definition), Point, -1);
            ++progressBar.Value;

            int excode2 = 40104001;
            if (Type == AppComHelper.PointType.Existing || Type == AppComHelper.PointType.Geodesic)
              excode2 = 40104002;
            if (Type == AppComHelper.PointType.Pzu)
              excode2 = 40101003;

            MPLF.CreateObjectTitle(hMap, siteEmpty, excode2, new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Unknown, Definition), new AppComHelper.EDGE(DefPoint, DefPoint));
            ++progressBar.Value;
          }

          for (int i = 0; i < listSquare.Count; ++i)
          {
            // A square with a null contour is skipped. Otherwise only its first polygon's points
            // are drawn, as a line object.
            if (listSquare[i].Contour != null)
            {
              AppComHelper.EdgeType type = listSquare[i].Type;
              if (type != AppComHelper.EdgeType.Remove)
              {
                int excode = 40103003;
                // Code table shared by squares and edges: Existing 40103002, Rprmzu 40103005,
                // Potsm 40103006, New 40103001, Zonemn 40103007, Zonear 40103008, and 40103003 for
                // the rest.
                switch (type)
                {
                  case AppComHelper.EdgeType.Existing:
                    excode = 40103002;
                    break;
                  case AppComHelper.EdgeType.Rprmzu:
                    excode = 40103005;
                    break;
                  case AppComHelper.EdgeType.Potsm:
                    excode = 40103006;
                    break;
                  case AppComHelper.EdgeType.New:
                    excode = 40103001;
                    break;
                  case AppComHelper.EdgeType.Zonemn:
                    excode = 40103007;
                    break;
                  case AppComHelper.EdgeType.Zonear:
                    excode = 40103008;
                    break;
                }
                MPLF.CreateObjectLine(this.hMap, siteEmpty, excode, null, listSquare[i].Contour.Polygons[0].Points, -1);
                ++progressBar.Value;
              }
            }
          }

          for (int i = 0; i < listEdge.Count; ++i)
          {
            AppComHelper.EdgeType type = listEdge[i].Type;
            if (type != AppComHelper.EdgeType.Remove)
            {
              AppComHelper.EDGE _edge = listEdge[i].Edge;
              int excode = 40103003;
              switch (type)
              {
                case AppComHelper.EdgeType.Existing:
                  excode = 40103002;
                  break;
                case AppComHelper.EdgeType.Rprmzu:
                  excode = 40103005;
                  break;
                case AppComHelper.EdgeType.Potsm:
                  excode = 40103006;
                  break;
                case AppComHelper.EdgeType.New:
                  excode = 40103001;
                  break;
                case AppComHelper.EdgeType.Zonemn:
                  excode = 40103007;
                  break;
                case AppComHelper.EdgeType.Zonear:
                  excode = 40103008;
                  break;
              }
              MPLF.CreateObjectLine(this.hMap, siteEmpty, excode, null, _edge.Points, -1);
              ++progressBar.Value;
            }
          }
        }
      }
      catch (Exception ex)
      {
        if (siteEmpty != 0)
        {
          MapAccess.mapCloseSiteForMap(this.hMap, siteEmpty);
        }
        siteEmpty = 0;
        MPLF.OpenSiteForMap(hMap, maps);
        MSF.WriteError("CreateDraftTP", ex, false);
      }
      if (siteEmpty != 0)
      {
        SetDraftsSetting(siteEmpty, "draft", maps, AppComHelper.VP.TechPlan, draft);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Создание схемы расположения для ТП
    /// </summary>
    /// <param name="techPlan">Технический план</param>
    /// <returns>Результат операции</returns>
    public bool CreateSchemaTP(ClassTP techPlan)
    {
      // Technical-plan schema: parent cadastral polygons from the main map, plus the drawing's
      // lines and titles. The form, reuse and cleanup rules are those of CreateSchemaMP.
      int siteEmpty = 0;
      int siteFull = 0;
      try
      {
				MainDll.general.ClassMap map = techPlan.Schema;

				int result = 0;
        if (map != null && !map.Empty)
        {
          using (FrmSelectOp frmSelectOp = new FrmSelectOp(new Size(), -1, "Схема"))
          {
            if (frmSelectOp.ShowDialog() == DialogResult.OK)
            {
              result = frmSelectOp.result;
            }
            else
            {
              return false;
            }
          }
        }
				string sitePath = MSF.TempPath + "schema.sit";
				string rscPath = MapAccess.netGetMapPath(this.hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(hMap, hMap));

				if (result == 1)
				{
					if (map.SaveFile(MSF.TempPath, 0))
						siteEmpty = MapAccess.mapOpenSiteForMap(hMap, sitePath, 0);
				}

				if (siteEmpty == 0)
        {
          if (enginer.X509Cert == null)
          {
            return false;
          }
          // A new schema needs the technical plan's drawing saved to TempPath. It comes from
          // MSF.TechPlan, not from techPlan.
          if (!MSF.TechPlan.DraftSpecified || MSF.TechPlan.Draft.Empty || !MSF.TechPlan.Draft.SaveFile(MSF.TempPath, 0))
          {
            throw new Exception("Ошибка файлов \"Чертежа\"");
          }
          CREATESITE info = new CREATESITE();
          info.Length = Marshal.SizeOf(typeof(CREATESITE));
          info.MapName = "schema";
          info.MapType = MAPTYPE.LARGESCALE;
          info.MaterialProjection = 0;
          info.Scale = MapAccess.mapGetMapScale(this.hMap);
          info.FirstMainParallel = 0.0;
          info.SecondMainParallel = 0.0;
          info.AxisMeridian = 0.0;
          info.MainPointParallel = 0.0;
          if (enginer.X509Cert == null)
          {
            return false;
          }
          siteEmpty = MapAccess.mapCreateAndAppendSite(this.hMap, sitePath, rscPath, ref info);
          if (siteEmpty == 0)
          {
            throw new Exception("Ошибка создания \"Схемы\"");
          }
          siteFull = MapAccess.mapOpenSiteForMap(this.hMap, MSF.TempPath + "draft.sit", 0);
          if (siteFull == 0)
          {
            throw new Exception("Ошибка \"Чертежа\"");
          }
          // Context on the main map for SQUARE objects of layer ZEMKADUCH. For each parent, its
          // number is appended to 32900 and cleared again afterwards.
          int context1 = MPLF.CreateSiteSelectContext(this.hMap, this.hMap, OBJLOCAL.SQUARE, "ZEMKADUCH");
          if (techPlan.Parents != null && techPlan.Parents.Count > 0)
          {
            for (int index = 0; index < techPlan.Parents.Count; ++index)
            {
              string number = techPlan.Parents[index].Number;
              MapAccess.mapSelectSemanticAppend(context1, SemHow.CMEQUAL, 32900, number);
              DFrame frame = new DFrame();
              int hObj = MapAccess.mapCreateObject(this.hMap, 1, KIND.IDDOUBLE2, 0);
              try
              {
                // A parent polygon that is found is copied into the schema, registered again as a
                // 40103001 line, committed, and its frame read from the copy.
                if (MapAccess.mapSeekSelectObject(this.hMap, hObj, context1, SEEKTYPE.FIRST) != 0)
                {
                  byte[] blob = new byte[MapAccess.mapGetObjectRecordLength(hObj)];
                  MapAccess.mapGetObjectRecord(hObj, blob, blob.Length);
                  int hCopy = MapAccess.mapPutObjectRecord(this.hMap, siteEmpty, blob, blob.Length, 0);
                  try
                  {
                    MapAccess.mapRegisterObject(hCopy, 40103001, OBJLOCAL.LINE);
                    MapAccess.mapCommitObject(hCopy);
                    MapAccess.mapObjectFrame(hCopy, ref frame);
                  }
                  finally
                  {
                    MapAccess.mapFreeObject(hCopy);
                  }
                }
                // The frame is then read from hObj, and the number's title runs from that frame's
                // centre to PointInc(0, 1) from it.
                MapAccess.mapObjectFrame(hObj, ref frame);
                ClassPoint classPoint = new ClassPoint(frame.Centre);
                AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Unknown, number);
                MPLF.CreateObjectTitle(this.hMap, siteEmpty, 40105002, semantic, new AppComHelper.EDGE(classPoint.Coord, classPoint.PointInc(0.0, 1.0)));
              }
              finally
              {
                MapAccess.mapFreeObject(hObj);
              }

              // Clearing keeps each search limited to the current parent's number.
              MapAccess.mapSelectSemanticClear(context1);
            }
          }
          MapAccess.mapDeleteSelectContext(context1);

          int context2 = MapAccess.mapCreateSiteSelectContext(this.hMap, siteFull);
          int hObj1 = MapAccess.mapCreateSiteObject(this.hMap, siteFull, KIND.IDDOUBLE2, 0);
          try
          {
            MapAccess.mapSelectLocal(context2, OBJLOCAL.ALL, 0);
            MapAccess.mapSelectLocal(context2, OBJLOCAL.LINE, 1);
            for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(this.hMap, siteFull, hObj1, context2, seekType) != 0; seekType = SEEKTYPE.NEXT)
            {
              byte[] blob = new byte[MapAccess.mapGetObjectRecordLength(hObj1)];
              MapAccess.mapGetObjectRecord(hObj1, blob, blob.Length);
              int hCopy = MapAccess.mapPutObjectRecord(this.hMap, siteEmpty, blob, blob.Length, 0);
              MapAccess.mapFreeObject(hCopy);
            }
          }
          finally
          {
            MapAccess.mapFreeObject(hObj1);
            MapAccess.mapDeleteSelectContext(context2);
          }

          // Only 40105002 titles are copied from the drawing here, where the ground schema also
          // copies 40105001 and 40105004.
          context2 = MPLF.CreateSiteSelectContext(this.hMap, siteFull, OBJLOCAL.TITLE, "OPISANIE");
          hObj1 = MapAccess.mapCreateSiteObject(this.hMap, siteFull, KIND.IDDOUBLE2, 0);
          try
          {
            for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(this.hMap, siteFull, hObj1, context2, seekType) != 0; seekType = SEEKTYPE.NEXT)
            {
              if (MapAccess.mapObjectExcode(hObj1) == 40105002)
              {
                byte[] blob = new byte[MapAccess.mapGetObjectRecordLength(hObj1)];
                MapAccess.mapGetObjectRecord(hObj1, blob, blob.Length);
                int hCopy = MapAccess.mapPutObjectRecord(this.hMap, siteEmpty, blob, blob.Length, 0);
                MapAccess.mapFreeObject(hCopy);
              }
            }
          }
          finally
          {
            MapAccess.mapFreeObject(hObj1);
            MapAccess.mapDeleteSelectContext(context2);
          }
          MapAccess.mapCloseSiteForMap(this.hMap, siteFull);
          MPLF.MapDeleteFile(MSF.TempPath, "draft");
        }
      }
      catch (Exception ex)
      {
        if (siteEmpty != 0)
        {
          MapAccess.mapCloseSiteForMap(hMap, siteEmpty);
        }
        siteEmpty = 0;
        if (siteFull != 0)
        {
          MapAccess.mapCloseSiteForMap(hMap, siteFull);
        }
        siteFull = 0;
        MSF.WriteError("CreateSchemaTP", ex, false);
      }
      if (siteEmpty != 0)
      {
        SetDraftsSetting(siteEmpty, "schema", null, AppComHelper.VP.TechPlan, null);
        return true;
      }
      return false;
    }

    public bool CreateGeodesicTP(ClassTP techPlan)
    {
      // Geodesic sheet for a technical plan, built as in CreateGeodesicMP with the plan's drawing,
      // SGP and geodesic points. There is no message when no target is found.
      int siteEmpty = 0;
      int siteFull = 0;
      int siteDraft = 0;
      object[] maps = null;
      try
      {
				MainDll.general.ClassMap geodesic = techPlan.Geodesic;

				int result = 0;
        if (geodesic != null && !geodesic.Empty)
        {
          using (FrmSelectOp frmSelectOp = new FrmSelectOp(new Size(), -1, "СГП"))
          {
            if (frmSelectOp.ShowDialog() == DialogResult.OK)
            {
              result = frmSelectOp.result;
            }
            else
            {
              return false;
            }
          }
        }
        maps = MPLF.CloseSiteForMap(hMap);
				string sitePath = MSF.TempPath + "geodesic.sit";
				string rscPath = MapAccess.netGetMapPath(this.hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(this.hMap, this.hMap));

				if (result == 1)
				{
					if (geodesic.SaveFile(MSF.TempPath, 0))
						siteEmpty = MapAccess.mapOpenSiteForMap(hMap, sitePath, 0);
				}

				if (siteEmpty == 0)
        {
          if (enginer.X509Cert == null)
          {
            return false;
          }
          if (!MSF.TechPlan.DraftSpecified || MSF.TechPlan.Draft.Empty || !MSF.TechPlan.Draft.SaveFile(MSF.TempPath, 0))
          {
            throw new Exception("Ошибка файлов \"Чертежа\"");
          }
          
          CREATESITE info = new CREATESITE();
          info.Length = Marshal.SizeOf(typeof(CREATESITE));
          info.MapName = "geodesic";
          info.MapType = MAPTYPE.LARGESCALE;
          info.MaterialProjection = 0;
          info.Scale = MapAccess.mapGetMapScale(this.hMap);
          info.FirstMainParallel = 0.0;
          info.SecondMainParallel = 0.0;
          info.AxisMeridian = 0.0;
          info.MainPointParallel = 0.0;
          if (enginer.X509Cert == null)
          {
            return false;
          }
          siteEmpty = MapAccess.mapCreateAndAppendSite(this.hMap, sitePath, rscPath, ref info);
          if (siteEmpty == 0)
          {
            throw new Exception("Ошибка создания \"СГП\"");
          }

          DialogResult dialogResult = DialogResult.No;
          if (MSF.ConvertToInt32(MSF.GetSetting("SCHEMA")) == 1)
          {
            dialogResult = MessageBox.Show("Отобразить объект схематично?\nДа - схематично; \nНет - полностью; \n", "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
          }

          List<AppComHelper.EDGE> listEdge = new List<AppComHelper.EDGE>();
          AppComHelper.EDGE edge = new AppComHelper.EDGE();
          double _Lenght = 100000.0;
          if (dialogResult == DialogResult.No)
          {
            siteDraft = MapAccess.mapOpenSiteForMap(this.hMap, MSF.TempPath + "draft.sit", 0);

            if (siteDraft == 0)
            {
              throw new Exception("Ошибка \"Чертежа\"");
            }

            int context = MapAccess.mapCreateSiteSelectContext(this.hMap, siteDraft);
            int hObj = MapAccess.mapCreateSiteObject(this.hMap, siteDraft, KIND.IDDOUBLE2, 0);
            try
            {
              for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(this.hMap, siteDraft, hObj, context, seekType) != 0; seekType = SEEKTYPE.NEXT)
              {
                byte[] blob = new byte[MapAccess.mapGetObjectRecordLength(hObj)];
                MapAccess.mapGetObjectRecord(hObj, blob, blob.Length);
                int hCopy = MapAccess.mapPutObjectRecord(this.hMap, siteEmpty, blob, blob.Length, 0);
                MapAccess.mapFreeObject(hCopy);
              }
            }
            finally
            {
              MapAccess.mapFreeObject(hObj);
              MapAccess.mapDeleteSelectContext(context);
            }
            MapAccess.mapCloseSiteForMap(this.hMap, siteDraft);
            MPLF.MapDeleteFile(MSF.TempPath, "draft");
          }

          if (techPlan.SGP != null && !techPlan.SGP.Empty)
          {
            siteFull = MapAccess.mapOpenSiteForMap(hMap, techPlan.SGP.FileName, 0);
            if (siteFull == 0)
            {
              throw new Exception("Ошибка \"Карты ГП\"");
            }

            int context = MapAccess.mapCreateSiteSelectContext(this.hMap, siteFull);
            int hObj = MapAccess.mapCreateSiteObject(this.hMap, siteFull, KIND.IDDOUBLE2, 0);
            try
            {
              for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(hMap, siteFull, hObj, context, seekType) != 0; seekType = SEEKTYPE.NEXT)
              {
                byte[] blob = new byte[MapAccess.mapGetObjectRecordLength(hObj)];
                MapAccess.mapGetObjectRecord(hObj, blob, blob.Length);
                int hCopy = MapAccess.mapPutObjectRecord(this.hMap, siteEmpty, blob, blob.Length, 0);
                MapAccess.mapFreeObject(hCopy);
              }
            }
            finally
            {
              MapAccess.mapFreeObject(hObj);
              MapAccess.mapDeleteSelectContext(context);
            }
            MapAccess.mapCloseSiteForMap(this.hMap, siteFull);
          }
          else if (techPlan.Geodesics != null)
          {
            DOUBLEPOINT drawingp = new DOUBLEPOINT();
            foreach (MainDll.general.ClassGeodesic geodesicPoint in techPlan.Geodesics)
            {
              int hObj = MapAccess.mapCreateSiteObject(hMap, siteEmpty, KIND.IDDOUBLE2, 0);
              try
              {
                // Same point-code rule as CreateGeodesicMP: 40120, 40130 or 40110.
                int excode = geodesicPoint.Strong ? (geodesicPoint.PName.Contains("ОМЗ") ? 40120 : 40130) : 40110;
                MapAccess.mapRegisterObject(hObj, excode, OBJLOCAL.POINT);
                MapAccess.mapAppendSemantic(hObj, 9, geodesicPoint.PName, byte.MaxValue);
                MapAccess.mapAppendPointPlane(hObj, geodesicPoint.Ord, 0);
                MapAccess.mapCommitObject(hObj);
              }
              finally
              {
                MapAccess.mapFreeObject(hObj);
              }
              int _hObj = MapAccess.mapCreateSiteObject(this.hMap, siteEmpty, KIND.IDDOUBLE2, 1);
              try
              {
                MapAccess.mapAppendSemantic(_hObj, 9, geodesicPoint.PName, byte.MaxValue);
                MapAccess.mapRegisterObject(_hObj, 40101003, OBJLOCAL.TITLE);
                MapAccess.mapAppendPointPlane(_hObj, geodesicPoint.Ord.PointInc(3.0, 3.0), 0);
                MapAccess.mapAppendPointPlane(_hObj, geodesicPoint.Ord.PointInc(3.0, 4.0), 0);
                MapAccess.netPutText(_hObj, geodesicPoint.PName, 0);
                MapAccess.mapPutTextHorizontalAlign(_hObj, FA.CENTER, 0);
                MapAccess.mapPutTextVerticalAlign(_hObj, FA.MIDDLE, 0);
                MapAccess.mapCommitObject(_hObj);
              }
              finally
              {
                MapAccess.mapFreeObject(_hObj);
              }
              if (!drawingp.Empty)
              {
                int hObj1 = MapAccess.mapCreateSiteObject(this.hMap, siteEmpty, KIND.IDDOUBLE2, 0);
                try
                {
                  MapAccess.mapRegisterObject(hObj1, 40220, OBJLOCAL.LINE);
                  MapAccess.mapAppendPointPlane(hObj1, drawingp, 0);
                  MapAccess.mapAppendPointPlane(hObj1, geodesicPoint.Ord, 0);
                  MapAccess.mapCommitObject(hObj1);
                }
                finally
                {
                  MapAccess.mapFreeObject(hObj1);
                }
              }
              drawingp = geodesicPoint.Ord;
            }
          }
          if (techPlan.Geodesics != null)
          {
            foreach (MainDll.general.ClassGeodesic geodesic1 in techPlan.Geodesics)
            {
              if (geodesic1.Survey)
              {
                DOUBLEPOINT ord = geodesic1.Ord;
                // Targets are only the Pzu points of techPlan.ObjectBorders; no work type adds
                // Existing points.
                if (techPlan.ObjectBorders.Count != 0)
                {
                  foreach (ClassBorder border in techPlan.ObjectBorders)
                  {
                    foreach (ClassContour classContour in border.Contours)
                    {
                      foreach (ClassPolygon classPolygon in classContour.Polygons)
                      {
                        foreach (ClassPoint classPoint in classPolygon.Points)
                        {
                          if (classPoint.Type == AppComHelper.PointType.Pzu)
                          {
                            AppComHelper.EDGE edge1 = new AppComHelper.EDGE(ord, classPoint.Coord);
                            if (edge1.Lenght < _Lenght)
                            {
                              _Lenght = edge1.Lenght;
                              edge = edge1;
                            }
                            if (dialogResult == DialogResult.No)
                            {
                              listEdge.Add(edge1);
                            }
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
          if (dialogResult == DialogResult.Yes)
          {
            listEdge.Add(edge);
            int hObj = MapAccess.mapCreateSiteObject(this.hMap, siteEmpty, KIND.IDDOUBLE2, 1);
            try
            {
              DOUBLEPOINT doublepoint = edge.point2;
              MapAccess.mapRegisterObject(hObj, 40063000, OBJLOCAL.POINT);
              MapAccess.mapAppendPointPlane(hObj, doublepoint.X, doublepoint.Y, 0);
              MapAccess.mapCommitObject(hObj);
            }
            finally
            {
              MapAccess.mapFreeObject(hObj);
            }
          }
          if (listEdge.Count > 0)
          {
            foreach (AppComHelper.EDGE edge2 in listEdge)
            {
              int hObj = MapAccess.mapCreateSiteObject(this.hMap, siteEmpty, KIND.IDDOUBLE2, 0);
              try
              {
                MapAccess.mapRegisterObject(hObj, 40230, OBJLOCAL.LINE);
                MapAccess.mapAppendPointPlane(hObj, edge2.point1, 0);
                MapAccess.mapAppendPointPlane(hObj, edge2.point2, 0);
                MapAccess.mapCommitObject(hObj);
              }
              finally
              {
                MapAccess.mapFreeObject(hObj);
              }
            }
          }
          if (_Lenght != 100000.0)
          {
            int hObj = MapAccess.mapCreateSiteObject(this.hMap, siteEmpty, KIND.IDDOUBLE2, 1);
            try
            {
              DOUBLEPOINT drawingp = edge.point2;
              MapAccess.mapAppendSemantic(hObj, 9, _Lenght.ToString("F2"), byte.MaxValue);
              MapAccess.mapRegisterObject(hObj, 40105002, OBJLOCAL.TITLE);
              MapAccess.mapAppendPointPlane(hObj, drawingp.X + 2.0, drawingp.Y + 2.0, 0);
              MapAccess.mapAppendPointPlane(hObj, drawingp.X + 2.0, drawingp.Y + 3.0, 0);
              MapAccess.netPutText(hObj, _Lenght.ToString("F2"), 0);
              MapAccess.mapPutTextHorizontalAlign(hObj, FA.CENTER, 0);
              MapAccess.mapPutTextVerticalAlign(hObj, FA.MIDDLE, 0);
              MapAccess.mapCommitObject(hObj);
            }
            finally
            {
              MapAccess.mapFreeObject(hObj);
            }
          }
        }
      }
      catch (Exception ex)
      {
        if (siteFull != 0)
        {
          MapAccess.mapCloseSiteForMap(this.hMap, siteFull);
        }
        siteFull = 0;
        if (siteEmpty != 0)
        {
          MapAccess.mapCloseSiteForMap(this.hMap, siteEmpty);
        }
        siteEmpty = 0;
        if (siteDraft != 0)
        {
          MapAccess.mapCloseSiteForMap(this.hMap, siteDraft);
        }
        siteDraft = 0;
        MPLF.OpenSiteForMap(hMap, maps);
        MSF.WriteError("CreateGeodesicTP", ex, false);
      }
      if (siteEmpty != 0)
      {
        SetDraftsSetting(siteEmpty, "geodesic", maps, AppComHelper.VP.TechPlan, null);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Создание чертежа КП
    /// </summary>
    /// <param name="zone">Зона</param>
    /// <param name="progressBar">Индикатор выполнения</param>
    /// <returns>Результат операции</returns>
    public bool CreateDraftZone(ClassZone zone, ProgressBar progressBar)
    {
      // Zone drawing, built from draft.Zone. The main map's other sites stay open, and null is
      // passed on for maps.
      int siteEmpty = 0;
      DraftMP draft = null;
      try
      {
				MainDll.general.ClassMap map = zone.Draft;

				int result = 0;
        int scale = 500;
        int paperSize = 0;
        int paperOrientation = 0;
        draft = new DraftMP(zone);

        DFrame frame = new DFrame();

				// Without a zone in draft, false is returned before any form is shown.
				if (draft.Zone != null)
					frame = draft.Zone.Border.Frame;
				else
					return false;

				Size size = new Size(Convert.ToInt32(frame.Width * 1200.0), Convert.ToInt32(frame.Height * 1200.0));
        int draftState = 0;

				if (map != null && !map.Empty)
				{
					// draftState is 2 when the zone's border has changed, 1 otherwise, and 0
					// without a saved drawing.
					if (zone.Border.IsChange)
						draftState = 2;
					else
						draftState = 1;
				}

				using (FrmSelectOp frmSelectOp = new FrmSelectOp(size, draftState, "Чертеж"))
        {
          if (frmSelectOp.ShowDialog() == DialogResult.OK)
          {
            result = frmSelectOp.result;
            scale = frmSelectOp.scale;
            paperSize = (int)frmSelectOp.paperSize;
            paperOrientation = (int)frmSelectOp.paperOrientation;
          }
          else
          {
            return false;
          }
        }

				string sitePath = MSF.TempPath + "draft.sit";
				string rscPath = MapAccess.netGetMapPath(this.hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(hMap, hMap));

				// result 1 with a successful save reopens draft.sit; result 1 with a failed save
				// goes on to build. result 2 stores point types on MSF.Zones.Zones[zone.Index], so
				// zone.Index must be a valid index there, then saves all zones and returns false.
				if (result == 1 && map.SaveFile(MSF.TempPath, 0))
				{
					siteEmpty = MapAccess.mapOpenSiteForMap(this.hMap, sitePath, 0);
				}
				else if (result == 2)
				{
					draft.CreateDraftZone(scale, progressBar);
					MSF.Zones.Zones[zone.Index].SetPointType(draft.PointNT);

					MSF.Zones.Save();
					return false;
				}

				if (siteEmpty == 0)
        {
          if (enginer.X509Cert == null)
          {
            return false;
          }
          draft.CreateDraftZone(scale, progressBar);
          
          List<AppComHelper.PointDraft> points = draft.PointNT.Values.ToList();
          List<AppComHelper.EdgeDraft> listEdge = draft.ListEdge;
          List<AppComHelper.TitleDraft> listTitle = draft.ListTitle;
          CREATESITE info = new CREATESITE();
          info.Length = Marshal.SizeOf(typeof(CREATESITE));
          info.MapName = string.Format("{0}_{1}_{2}", scale, paperSize, paperOrientation);
          info.MapType = MAPTYPE.LARGESCALE;
          info.MaterialProjection = 0;
          info.Scale = MapAccess.mapGetMapScale(this.hMap);
          info.FirstMainParallel = 0.0;
          info.SecondMainParallel = 0.0;
          info.AxisMeridian = 0.0;
          info.MainPointParallel = 0.0;
          if (enginer.X509Cert == null)
          {
            return false;
          }
          siteEmpty = MapAccess.mapCreateAndAppendSite(this.hMap, sitePath, rscPath, ref info);
          if (siteEmpty == 0)
          {
            throw new Exception("Ошибка создания \"Чертежа\"");
          }
          progressBar.Minimum = 0;
          progressBar.Value = 0;
          // Same count as the ground drawing: titles, two steps per point, and edges, with Remove
          // edges not counted as they are drawn.
          progressBar.Maximum = listTitle.Count + points.Count * 2 + listEdge.Count;
          for (int i = 0; i < listTitle.Count; ++i)
          {
            AppComHelper.ExistenceType titleType = listTitle[i].TitleType;
            AppComHelper.EDGE lineTitle = listTitle[i].LineTitle;
            string definition = listTitle[i].Definition;

            int excode = 40105004;
            if (titleType == AppComHelper.ExistenceType.Existing)
            {
              excode = 40105002;
            }
            if (titleType == AppComHelper.ExistenceType.New)
            {
              excode = 40105001;
            }

            AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Unknown, definition);
            MPLF.CreateObjectTitle(this.hMap, siteEmpty, excode, semantic, lineTitle);
            ++progressBar.Value;
          }

          for (int i = 0; i < points.Count; ++i)
          {
            string Definition = points[i].Definition;
            DOUBLEPOINT Point = points[i].Point;
            DOUBLEPOINT DefPoint = points[i].DefPoint;
            AppComHelper.PointType Type = points[i].Type;

            int excode1 = 40102003;
            if (Type == AppComHelper.PointType.Existing)
              excode1 = 40102002;
            if (Type == AppComHelper.PointType.Pzu)
              excode1 = 40102001;

            MPLF.CreateObjectPoint(hMap, siteEmpty, excode1, new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Unknown, Definition), Point, -1);
            ++progressBar.Value;

            int excode2 = 40104001;
            if (Type == AppComHelper.PointType.Existing || Type == AppComHelper.PointType.Geodesic)
              excode2 = 40104002;
            if (Type == AppComHelper.PointType.Pzu)
              excode2 = 40101003;

            MPLF.CreateObjectTitle(hMap, siteEmpty, excode2, new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Unknown, Definition), new AppComHelper.EDGE(DefPoint, DefPoint));
            ++progressBar.Value;
          }

          for (int i = 0; i < listEdge.Count; ++i)
          {
            AppComHelper.EdgeType type = listEdge[i].Type;
            if (type != AppComHelper.EdgeType.Remove)
            {
              AppComHelper.EDGE _edge = listEdge[i].Edge;
              int excode = 40103003;
              // Zone edges use only New (40103001) and Existing (40103002); every other type
              // except Remove gets 40103003.
              if (type == AppComHelper.EdgeType.New)
              {
                excode = 40103001;
              }
              if (type == AppComHelper.EdgeType.Existing)
              {
                excode = 40103002;
              }

              MPLF.CreateObjectLine(this.hMap, siteEmpty, excode, null, _edge.Points, -1);
              ++progressBar.Value;
            }
          }
        }
      }
      catch (Exception ex)
      {
        if (siteEmpty != 0)
        {
          MapAccess.mapCloseSiteForMap(this.hMap, siteEmpty);
        }
        siteEmpty = 0;
        MSF.WriteError("CreateDraftKP", ex, false);
      }
      if (siteEmpty != 0)
      {
        // No sites were closed here, so null goes to SetDraftsSetting for maps.
        SetDraftsSetting(siteEmpty, "draft", null, AppComHelper.VP.Zone, draft);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Создание чертежа КП
    /// </summary>
    /// <param name="zones">Зоны</param>
    /// <param name="progressBar">Индикатор выполнения</param>
    /// <returns>Результат операции</returns>
    public bool CreateDraftZones(ClassZones zones, ProgressBar progressBar)
    {
      // Drawing for the whole zone set, built from draft.zones. It returns false before the form
      // when that is null.
      int siteEmpty = 0;
      DraftMP draft = null;
      try
      {
				MainDll.general.ClassMap map = zones.Draft;

				int result = 0;
        int scale = 500;
        int paperSize = 0;
        int paperOrientation = 0;
        draft = new DraftMP(zones);

        DFrame frame = new DFrame();

				if (draft.zones != null)
					frame = draft.zones.Frame;
				else
					return false;

				Size size = new Size(Convert.ToInt32(frame.Width * 1200.0), Convert.ToInt32(frame.Height * 1200.0));
				int draftState;

				// Only states 0 and 1 are offered; a change state of 2 is never passed here.
				if (map == null || map.Empty)
					draftState = 0;
				else
					draftState = 1;

				using (FrmSelectOp frmSelectOp = new FrmSelectOp(size, draftState, "Чертеж"))
        {
          if (frmSelectOp.ShowDialog() == DialogResult.OK)
          {
            result = frmSelectOp.result;
            scale = frmSelectOp.scale;
            paperSize = (int)frmSelectOp.paperSize;
            paperOrientation = (int)frmSelectOp.paperOrientation;
          }
          else
          {
            return false;
          }
        }

				string sitePath = MSF.TempPath + "draft.sit";
				string rscPath = MapAccess.netGetMapPath(hMap) + MapAccess.netGetRscName(MapAccess.mapGetRscIdent(hMap, hMap));

				if (result == 1)
				{
					if (map.SaveFile(MSF.TempPath, 0))
						siteEmpty = MapAccess.mapOpenSiteForMap(hMap, sitePath, 0);
				}

				// There is no certificate check before building, and the site is built whenever
				// result 1 did not reopen one, result 2 included.
				if (siteEmpty == 0)
        {
          draft.CreateDraftZones(scale, progressBar);
          
          List<AppComHelper.PointDraft> points = draft.PointNT.Values.ToList();
          List<AppComHelper.EdgeDraft> listEdge = draft.ListEdge;
          List<AppComHelper.TitleDraft> listTitle = draft.ListTitle;
          CREATESITE info = new CREATESITE();
          info.Length = Marshal.SizeOf(typeof(CREATESITE));
          info.MapName = string.Format("{0}_{1}_{2}", scale, paperSize, paperOrientation);
          info.MapType = MAPTYPE.LARGESCALE;
          info.MaterialProjection = 0;
          info.Scale = MapAccess.mapGetMapScale(this.hMap);
          info.FirstMainParallel = 0.0;
          info.SecondMainParallel = 0.0;
          info.AxisMeridian = 0.0;
          info.MainPointParallel = 0.0;
          siteEmpty = MapAccess.mapCreateAndAppendSite(this.hMap, sitePath, rscPath, ref info);
          if (siteEmpty == 0)
          {
            throw new Exception("Ошибка создания \"Чертежа\"");
          }
          progressBar.Minimum = 0;
          progressBar.Value = 0;
          // One step per title, per point (point and label together) and per edge. Example: 2
          // titles, 5 points and 8 edges give 15.
          progressBar.Maximum = points.Count + listEdge.Count + listTitle.Count;
          for (int i = 0; i < listTitle.Count; ++i)
          {
            AppComHelper.EDGE lineTitle = listTitle[i].LineTitle;
            string definition = listTitle[i].Definition;
            // Codes come from the draft items themselves (Excode, DefExcode) instead of being
            // chosen by type here, and no item is skipped.
            int excode = listTitle[i].Excode;
            AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Unknown, definition);
            MPLF.CreateObjectTitle(this.hMap, siteEmpty, excode, semantic, lineTitle);
            ++progressBar.Value;
          }
          for (int i = 0; i < points.Count; ++i)
          {
            string Definition = points[i].Definition;
            DOUBLEPOINT Point = points[i].Point;
            DOUBLEPOINT DefPoint = points[i].DefPoint;
            int Excode = points[i].Excode;
            int DefExcode = points[i].DefExcode;
            AppComHelper.SEMANTIC semantic = new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Unknown, Definition);

            // The same semantic instance is passed to the point and to its label.
            MPLF.CreateObjectPoint(hMap, siteEmpty, Excode, semantic, Point, -1);
            AppComHelper.EDGE edge2 = new AppComHelper.EDGE(DefPoint, DefPoint);
            MPLF.CreateObjectTitle(hMap, siteEmpty, DefExcode, semantic, edge2);
            ++progressBar.Value;
          }
          for (int i = 0; i < listEdge.Count; ++i)
          {
            AppComHelper.EDGE _edge = listEdge[i].Edge;
            MPLF.CreateObjectLine(this.hMap, siteEmpty, listEdge[i].Excode, null, _edge.Points, -1);
            ++progressBar.Value;
          }
        }
      }
      catch (Exception ex)
      {
        if (siteEmpty != 0)
        {
          MapAccess.mapCloseSiteForMap(this.hMap, siteEmpty);
        }
        siteEmpty = 0;
        MSF.WriteError("CreateDraftKP", ex, false);
      }
      if (siteEmpty != 0)
      {
        SetDraftsSetting(siteEmpty, "draft", null, AppComHelper.VP.Zones, draft);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Вырезание картинки из слоя
    /// </summary>
    /// <param name="map">Слой</param>
    /// <param name="dp">Координата точки вырезки</param>
    /// <param name="customPaperSize">Формат бумаги</param>
    /// <param name="customPaperOrientation">Ориентация бумаги</param>
    /// <param name="visibleMaps">Учитывать ли строю</param>
    /// <returns>Файлы изображений с масштабом</returns>
    public string[] CreateDraftPicture(ClassMap map, DOUBLEPOINT dp, ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation, bool visibleMaps = false)
    {
      // Paints a saved drawing to image files and returns one entry per image of the form
      // file|file|...|scale. Returns null when there is no certificate, when no image was made, or
      // after a logged exception; an empty map only logs a message.
      if (this.enginer.X509Cert != null)
      {
        if (map != null && !map.Empty)
        {
          object[] maps = null;
          try
          {
            List<string> stringList = new List<string>();
            // With visibleMaps false, the main map's other sites are closed while painting. With
            // true they stay open, and maps stays null.
            if (!visibleMaps)
            {
              maps = MPLF.CloseSiteForMap(this.hMap);
            }
            // The main map's view flag is switched off while painting, and the outer finally
            // switches it back on if it is 0.
            if (MapAccess.mapGetSiteViewFlag(this.hMap, this.hMap) == 1)
            {
              MapAccess.mapSetSiteViewFlag(this.hMap, this.hMap, 0);
            }

            int fileIndex = 0;
						// The drawing is written to TempPath and opened as draft.sit. The inner
						// finally restores the view type, closes the site and deletes the files.
						if (!map.SaveFile(MSF.TempPath, 0))
							throw new Exception("Ошибка файлов \"Чертежа\"");

            string str = MSF.TempPath + "draft";
            int siteHandle = MapAccess.mapOpenSiteForMap(this.hMap, str + ".sit", 0);
            if (siteHandle == 0)
            {
              throw new Exception("Ошибка \"Чертежа\"");
            }
            // mapSetViewType returns the previous type, and the inner finally restores it.
            int viewType = MapAccess.mapSetViewType(this.hMap, 3);
            try
            {
              int sheetScale = 500;
              // The site name holds scale_size_orientation, as the drawing builders write it.
              // Example: 1000_2_1 gives sheet scale 1000, paper size 2 and orientation 1, written
              // back through the ref parameters. A name with fewer than two '_' makes the index
              // access throw; that is logged and null is returned.
              string[] siteNameParts = MapAccess.netGetSiteName(this.hMap, siteHandle).Split('_');
              if (siteNameParts != null)
              {
                sheetScale = MSF.ConvertToInt32(siteNameParts[0]);
                customPaperSize = (CustomPaperSize)MSF.ConvertToInt32(siteNameParts[1]);
                customPaperOrientation = (CustomPaperOrientation)MSF.ConvertToInt32(siteNameParts[2]);
              }
              Size size = MSF.GetSize(customPaperSize, customPaperOrientation);
              // The sheet frame around dp is derived from the paper size and the sheet scale.
              DFrame frameFromSheet = dp.GetFrameFromSheet(size, sheetScale);
							// Files are named draft0, draft1 and so on from fileIndex. The first
							// image covers the sheet around dp.
							string[] jpgFiles = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, this.hMap, str + fileIndex++.ToString(), 
																												frameFromSheet, sheetScale, 0);

              if(jpgFiles != null)
                stringList.Add(GetStrJpgFile(jpgFiles) + "|" + sheetScale.ToString());

              int context = MPLF.CreateSiteSelectContext(this.hMap, siteHandle, OBJLOCAL.SQUARE, "OPISANIE");
              try
              {
                // Insets are SQUARE objects of layer OPISANIE in the drawing, and the user is
                // asked before they are painted. Each inset uses its own scale from semantic 9
                // (500 when missing or 0) and its own frame.
                if (MapAccess.mapSeekSelectObjectCount(this.hMap, context) > 0 && MessageBox.Show("На чертеже обнаружены врезки. Построить отчет по врезкам?\n", "Внимание!!!", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                  int siteHobj = MapAccess.mapCreateSiteObject(this.hMap, siteHandle, KIND.IDDOUBLE2, 0);
                  try
                  {
                    for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(this.hMap, siteHandle, siteHobj, context, seekType) > 0; seekType = SEEKTYPE.NEXT)
                    {
                      int scale = 0;
                      int semNumber = MapAccess.mapSemanticNumber(siteHobj, 9);
                      if (semNumber != 0)
                        scale = MSF.ConvertToInt32(MapAccess.netSemanticValue(siteHobj, semNumber));
                      
                      if( scale == 0)
                        scale = 500;

                      AppComHelper.DFrame frame = MPLF.CreateMultiContour(siteHobj, false).Frame;
                      Size paperSize = new Size(MSF.ConvertToInt32(frameFromSheet.Width * 1000.0 / scale + 2.0), MSF.ConvertToInt32(frameFromSheet.Height * 1000.0 / scale + 2.0));
											jpgFiles = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, this.hMap, str + fileIndex++.ToString(), 
																												frame, scale, 0);

											if(jpgFiles != null)
												stringList.Add(GetStrJpgFile(jpgFiles) + "|" + scale.ToString());

										}
                  }
                  finally
                  {
                    MapAccess.mapFreeObject(siteHobj);
                  }
                }
              }
              finally
              {
                MapAccess.mapDeleteSelectContext(context);
              }
            }
            finally
            {
              MapAccess.mapSetViewType(this.hMap, viewType);
              MapAccess.mapCloseSiteForMap(this.hMap, siteHandle);
              map.DeleteFile();
            }
            // An empty list gives null, not an empty array.
            if (stringList.Count > 0)
            {
              return stringList.ToArray();
            }
          }
          catch (Exception ex)
          {
            MSF.WriteError("CreateDraftPicture", ex, false);
          }
          finally
          {
            MPLF.OpenSiteForMap(hMap, maps);
            if (MapAccess.mapGetSiteViewFlag(this.hMap, this.hMap) == 0)
            {
              MapAccess.mapSetSiteViewFlag(this.hMap, this.hMap, 1);
            }
          }
        }
        else
        {
          MSF.logWriter("Постройте с начало Чертеж", true);
        }
      }
      return null;
    }

    /// <summary>
    /// Вырезание картинки из схемы
    /// </summary>
    /// <param name="vp">Версия</param>
    /// <param name="typeMap">Тип</param>
    /// <param name="customPaperSize">Формат бумаги</param>
    /// <param name="customPaperOrientation">Ориентация бумаги</param>
    /// <returns>Результат операции</returns>
    public string[] CreateSchemaPicture(AppComHelper.VP vp, string typeMap, ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation)
    {
      // Paints a saved schema-type map chosen by vp and typeMap, with the same entry format, inset
      // prompt and view-flag handling as CreateDraftPicture. The main map's other sites stay open.
      if (this.enginer.X509Cert != null)
      {
        List<string> stringList = new List<string>();
        try
        {
          if (MapAccess.mapGetSiteViewFlag(this.hMap, this.hMap) == 1)
          {
            MapAccess.mapSetSiteViewFlag(this.hMap, this.hMap, 0);
          }
          MainDll.general.ClassMap classMap = null;
          DFrame frame = new DFrame();
          // vp selects the frame and the map: the technical-plan schema; the ground schema or
          // srzuOnKPT by typeMap; the zone drawing; or the zone set's drawing. An unknown typeMap
          // under Ground leaves classMap null, and nothing is painted.
          switch (vp)
          {
            case AppComHelper.VP.TechPlan:
              frame = MSF.TechPlan.Frame;
              classMap = MSF.TechPlan.Schema;
              break;
            case AppComHelper.VP.Ground:
              frame = MSF.Ground.Frame;
              switch (typeMap)
              {
                case "schema":
                  classMap = MSF.Ground.Schema;
                  break;
                case "srzuOnKPT":
                  classMap = MSF.Ground.SRZUonKPT;
                  break;
              }
              break;
            case AppComHelper.VP.Zone:
              frame = MSF.Zone.Border.Frame;
              classMap = MSF.Zone.Draft;
              break;
            case AppComHelper.VP.Zones:
              frame = MSF.Zones.Frame;
              classMap = MSF.Zones.Draft;
              break;
          }
          if (classMap != null && !classMap.Empty)
          {
            int fileIndex = 0;
            int sheetScale = 500;
            // The form sets the sheet scale and, through the ref parameters, the paper size and
            // orientation. Cancelling returns null.
            using (FrmSelectOp frmSelectOp = new FrmSelectOp(new Size(), 3, "Схема"))
            {
              if (frmSelectOp.ShowDialog() == DialogResult.OK)
              {
                sheetScale = frmSelectOp.scale;
                customPaperSize = frmSelectOp.paperSize;
                customPaperOrientation = frmSelectOp.paperOrientation;
              }
              else
              {
                return null;
              }
            }
            // The opened file is named by typeMap, not by classMap, so typeMap must match the name
            // SaveFile writes.
            string str = MSF.TempPath + typeMap;
            if (!classMap.SaveFile(MSF.TempPath, 0))
            {
              throw new Exception("Ошибка файлов \"Схемы\"");
            }
            int siteHandle = MapAccess.mapOpenSiteForMap(this.hMap, str + ".sit", 0);
            if (siteHandle == 0)
            {
              throw new Exception("Ошибка \"Схемы\"");
            }
            // View type 6 is set for schemas, where the drawing and geodesic pictures use 3; the
            // previous type is restored in finally.
            int viewType = MapAccess.mapSetViewType(this.hMap, 6);
            try
            {
              Size size = MSF.GetSize(customPaperSize, customPaperOrientation);
              DFrame frameFromSheet = frame.GetFrameFromSheet(size, sheetScale);
							string[] strArray = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, this.hMap,
																												str + fileIndex++.ToString(), frameFromSheet, sheetScale, 0);

							if (strArray != null)
								stringList.Add(GetStrJpgFile(strArray) + "|" + sheetScale.ToString());

							int context = MPLF.CreateSiteSelectContext(this.hMap, siteHandle, OBJLOCAL.SQUARE, "OPISANIE");
              try
              {
                if (MapAccess.mapSeekSelectObjectCount(this.hMap, context) > 0 && MessageBox.Show("На чертеже обнаружены врезки. Построить отчет по врезкам?\n", "Внимание!!!", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                  int siteHobj = MapAccess.mapCreateSiteObject(this.hMap, siteHandle, KIND.IDDOUBLE2, 0);
                  try
                  {
                    for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(this.hMap, siteHandle, siteHobj, context, seekType) > 0; seekType = SEEKTYPE.NEXT)
                    {
                      int scale = 0;
                      int orient = 0;

                      int semNumber = MapAccess.mapSemanticNumber(siteHobj, 9);
                      
                      if (semNumber != 0)
                      {
                        string semValue = MapAccess.netSemanticValue(siteHobj, semNumber);
                        // Semantic 9 holds either "scale" or "scale_orient". Example: "1000_3"
                        // gives scale 1000 and orient 3, while "1000" gives scale 1000 and orient 0.
                        // "1000_" leaves one part, so parts[1] throws.
                        if (semValue.Contains("_"))
                        {
                          string[] parts = semValue.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                          if (parts != null)
                          {
                            scale = MSF.ConvertToInt32(parts[0]);
                            orient = MSF.ConvertToInt32(parts[1]);
                          }
                        }
                        else
                          scale = MSF.ConvertToInt32(semValue);
                      }
                      if (scale == 0)
                      {
                        scale = 500;
                      }
                      DFrame frame1 = MPLF.CreateMultiContour(siteHobj, false).Frame;

											// Inset images pass their own orient to PaintToBmp,
											// while the main sheet passes 0.
											strArray = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, this.hMap, str + fileIndex++.ToString(), 
																											frame1, scale, orient);
											if (strArray != null)
												stringList.Add(GetStrJpgFile(strArray) + "|" + scale.ToString());

									}
                  }
                  finally
                  {
                    MapAccess.mapFreeObject(siteHobj);
                  }
                }
              }
              finally
              {
                MapAccess.mapDeleteSelectContext(context);
              }
            }
            finally
            {
              MapAccess.mapSetViewType(this.hMap, viewType);
              MapAccess.mapCloseSiteForMap(this.hMap, siteHandle);
              classMap.DeleteFile();
            }
          }
          if (stringList.Count > 0)
          {
            return stringList.ToArray();
          }
        }
        catch (Exception ex)
        {
          MSF.WriteError("CreateSchemaPicture", ex, false);
        }
        finally
        {
          if (MapAccess.mapGetSiteViewFlag(this.hMap, this.hMap) == 0)
          {
            MapAccess.mapSetSiteViewFlag(this.hMap, this.hMap, 1);
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Paints the geodesic sheet of MSF.TechPlan when vp is TechPlan and of MSF.Ground otherwise.
    /// It returns entries in the file|...|scale format, or null on no certificate, an empty map,
    /// Cancel or a logged exception.
    /// </summary>
    public string[] CreateGeodesicPicture(AppComHelper.VP vp, ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation)
    {
      if (this.enginer.X509Cert != null)
      {
        object[] maps = null;
        try
        {
          List<string> stringList = new List<string>();
          int fileIndex = 0;
          if (MapAccess.mapGetSiteViewFlag(this.hMap, this.hMap) == 1)
          {
            MapAccess.mapSetSiteViewFlag(this.hMap, this.hMap, 0);
          }
          int scale1 = 0;

          // An empty or missing sheet returns null before any form is shown.
          MainDll.general.ClassMap map = vp == AppComHelper.VP.TechPlan ? MSF.TechPlan.Geodesic : MSF.Ground.Geodesic;
          if (map == null || map.Empty)
            return null;

          int viewType;
          using (FrmSelectOp frmSelectOp = new FrmSelectOp(new Size(), 4, "СГП"))
          {
            if (frmSelectOp.ShowDialog() == DialogResult.OK)
            {
              customPaperSize = frmSelectOp.paperSize;
              customPaperOrientation = frmSelectOp.paperOrientation;
              scale1 = frmSelectOp.scale;
            }
            else
            {
              return null;
            }
          }
          // Yes paints two half-height images, No paints one full image plus optional insets, and
          // Cancel paints nothing, giving null.
          DialogResult dialogResult = MessageBox.Show("Создать СГП с врезкой?\nДа - с врезкой; \nНет - общий; \nОтмена - отмена операции.", "Внимание", MessageBoxButtons.YesNoCancel);
          Size size = MSF.GetSize(customPaperSize, customPaperOrientation);
          if (dialogResult != DialogResult.Cancel)
          {
            maps = MPLF.CloseSiteForMap(this.hMap);
						string str = MSF.TempPath + "geodesic";
            if (!map.SaveFile(MSF.TempPath, 0))
            {
              throw new Exception("Ошибка файлов \"СГП\"");
            }
            int siteHandle = MapAccess.mapOpenSiteForMap(this.hMap, str + ".sit", 0);
            if (siteHandle == 0)
            {
              throw new Exception("Ошибка \"СГП\"");
            }
            viewType = MapAccess.mapSetViewType(this.hMap, 3);
            try
            {
              // Extent of the whole SGP site, used to centre and scale the overview image.
              DFrame frame = MPLF.mapSiteDimensions(this.hMap, siteHandle);
              if (dialogResult == DialogResult.No)
              {
                // GetScale takes the frame, the sheet size and factor 1.2, and the sheet frame is
                // laid out at that scale around the frame's centre.
                int scale2 = MPLF.GetScale(frame, size, 1.2f);
                DOUBLEPOINT centre = frame.Centre;
                DFrame frameFromSheet = centre.GetFrameFromSheet(size, scale2);
								string[] strArray = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, this.hMap,
																													str + fileIndex++.ToString(), frameFromSheet, scale2, 0);

                // Every entry ends in scale1, the scale chosen in the form, not the scale used for
                // painting.
                if (strArray != null)
                  stringList.Add(GetStrJpgFile(strArray) + "|" + scale1.ToString());

								int context = MPLF.CreateSiteSelectContext(this.hMap, siteHandle, OBJLOCAL.SQUARE, "OPISANIE");
                try
                {
                  if (MapAccess.mapSeekSelectObjectCount(this.hMap, context) > 0)
                  {
                    dialogResult = MessageBox.Show("На чертеже обнаружены врезки. Построить отчет по врезкам?\n", "Внимание!!!", MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                      int siteHobj = MapAccess.mapCreateSiteObject(this.hMap, siteHandle, KIND.IDDOUBLE2, 0);
                      try
                      {
                        for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(this.hMap, siteHandle, siteHobj, context, seekType) > 0; seekType = SEEKTYPE.NEXT)
                        {
                          int scale3 = 0;
                          // Together with the fileIndex++ below, each inset advances the counter by 2.
                          // File names run geodesic0 for the overview, then geodesic2, geodesic4
                          // and so on for the insets.
                          ++fileIndex;
                          int semNumber = MapAccess.mapSemanticNumber(siteHobj, 9);
                          if (semNumber > 0)
                          {
                            scale3 = MSF.ConvertToInt32(MapAccess.netSemanticValue(siteHobj, semNumber));
                          }
                          if (scale3 == 0)
                          {
                            scale3 = 500;
                          }
                          DFrame frame1 = MPLF.CreateMultiContour(siteHobj, false).Frame;
                          // The inset's frame is widened with Expand(2.0, scale3) before it is
                          // painted.
                          DFrame frame2 = frame1.Expand(2.0, scale3);
													strArray = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, this.hMap,
																													str + fileIndex++.ToString(), frame2, scale3, 0);
                          if (strArray != null)
													{
														stringList.Add(GetStrJpgFile(strArray) + "|" + scale1.ToString());
													}
                        }
                      }
                      finally
                      {
                        MapAccess.mapFreeObject(siteHobj);
                      }
                    }
                  }
                }
                finally
                {
                  MapAccess.mapDeleteSelectContext(context);
                }
              }
              else
              {
                // Yes: the sheet height is halved, for example 2000 becomes 1000. Two images are
                // made: the SGP site around its centre with factor 1.2, and the plan's own frame
                // with factor 1.3.
                size.Height /= 2;
                int scale2 = MPLF.GetScale(frame, size, 1.2f);
                DOUBLEPOINT centre = frame.Centre;
                DFrame frameFromSheet = centre.GetFrameFromSheet(size, scale2);
                string[] strArray = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, this.hMap,
																												str + fileIndex++.ToString(), frameFromSheet, scale2, 0);

                if (strArray != null)
                  stringList.Add(GetStrJpgFile(strArray) + "|" + scale1.ToString());

                DFrame frame1 = vp == AppComHelper.VP.TechPlan ? MSF.TechPlan.Frame : MSF.Ground.Frame;
                int scale3 = MPLF.GetScale(frame1, size, 1.3f);
                centre = frame1.Centre;
                DFrame frameFromSheet1 = centre.GetFrameFromSheet(size, scale3);
								strArray = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, this.hMap, 
																									str + fileIndex++.ToString(), frameFromSheet1, scale3, 0);
								if (strArray != null)
									stringList.Add(GetStrJpgFile(strArray) + "|" + scale1.ToString());
							}
            }
            finally
            {
              MapAccess.mapSetViewType(this.hMap, viewType);
              MapAccess.mapCloseSiteForMap(this.hMap, siteHandle);
              map.DeleteFile();
            }
          }
          if (stringList.Count > 0)
          {
            return stringList.ToArray();
          }
        }
        catch (Exception ex)
        {
          MSF.WriteError("CreateGeodesicPicture", ex, false);
        }
        finally
        {
          // Reopens the sites closed above. When Cancel was chosen nothing was closed, and maps is
          // still null.
          MPLF.OpenSiteForMap(hMap, maps);
          if (MapAccess.mapGetSiteViewFlag(this.hMap, this.hMap) == 0)
          {
            MapAccess.mapSetSiteViewFlag(this.hMap, this.hMap, 1);
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Вырезание картинки из слоя
    /// </summary>
    /// <param name="customPaperSize">Формат бумаги</param>
    /// <param name="customPaperOrientation">Ориентация бумаги</param>
    /// <param name="isA4">Формат A4 без выбора</param>
    /// <returns>Результат операции</returns>
    public string[] CreateRedistributionPicture(ref CustomPaperSize customPaperSize, ref CustomPaperOrientation customPaperOrientation, bool isA4)
    {
      // Paints the ground's redistribution map (other.sit) as a single image whose entry ends in
      // |0. Returns null when there is no certificate, no map, a cancelled form, or a logged
      // exception.
      if (this.enginer.X509Cert != null)
      {
        object[] maps = null;
        try
        {
          List<string> stringList = new List<string>();
          if (MapAccess.mapGetSiteViewFlag(this.hMap, this.hMap) == 1)
            MapAccess.mapSetSiteViewFlag(this.hMap, this.hMap, 0);

          MainDll.general.ClassMap map = MSF.Ground.Redistribution;
          if (map != null && !map.Empty)
          {
            maps = MPLF.CloseSiteForMap(this.hMap);
            if (!map.SaveFile(MSF.TempPath, 0))
              throw new Exception("Ошибка файлов \"Перераспределение\"");

						string str = MSF.TempPath + "other";
            int siteHandle = MapAccess.mapOpenSiteForMap(hMap, str + ".sit", 0);
            if (siteHandle == 0)
              throw new Exception("Ошибка \"Перераспределение\"");

						try
            {
              // With isA4 the form is skipped and A4 landscape is written back. Otherwise
              // cancelling returns null, and the inner finally still closes the site and deletes
              // the files.
              if (!isA4)
              {
                using (FrmSelectOp frmSelectOp = new FrmSelectOp(new Size(), 4, "Перераспределение"))
                {
                  if (frmSelectOp.ShowDialog() == DialogResult.OK)
                  {
                    customPaperSize = frmSelectOp.paperSize;
                    customPaperOrientation = frmSelectOp.paperOrientation;
                  }
                  else
                  {
                    return null;
                  }
                }
              }
              else
              {
                customPaperSize = CustomPaperSize.A4;
                customPaperOrientation = CustomPaperOrientation.Land;
              } 
              DFrame frame = MSF.Ground.Frame;
              Size size = MSF.GetSize(customPaperSize, customPaperOrientation);
              // The whole ground frame is passed directly, not a sheet frame, at the scale
              // GetScale gives with factor 1.2. The file base name is other, with no index.
              string[] strArray = MapAccess.PaintToBmp(customPaperSize, customPaperOrientation, this.hMap,
                                                            str, frame, MPLF.GetScale(frame, size, 1.2f), 0);
              if (strArray != null)
                stringList.Add(GetStrJpgFile(strArray) + "|0");
            }
            finally
            {
              MapAccess.mapCloseSiteForMap(this.hMap, siteHandle);
              map.DeleteFile();
            }
          }
          if (stringList.Count > 0)
          {
            return stringList.ToArray();
          }
        }
        catch (Exception ex)
        {
          MSF.WriteError("CreateDraftPicture", ex, false);
        }
        finally
        {
          MPLF.OpenSiteForMap(hMap, maps);
          if (MapAccess.mapGetSiteViewFlag(this.hMap, this.hMap) == 0)
          {
            MapAccess.mapSetSiteViewFlag(this.hMap, this.hMap, 1);
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Joins file names with '|'. Example: a.jpg and b.jpg give a.jpg|b.jpg, and an empty array
    /// gives an empty string. The callers then append |scale.
    /// </summary>
    private static string GetStrJpgFile(string[] jpgfiles)
    {
      string str = string.Empty;
      foreach (string jpgfile in jpgfiles)
      {
        if (!string.IsNullOrEmpty(str))
        {
          str += "|";
        }
        str += jpgfile;
      }
      return str;
    }

    /// <summary>
    /// Установка настроек для Чертежа:
    /// Установка активности слоя
    /// </summary>
    /// <param name="hSite">handle карты</param>
    /// <param name="maps">Обозначение слоя</param>
    /// <param name="vp">Разметка вкладки</param>
    /// <param name="dmp">Класс чертежа для быстрого обновления</param>
    private void SetDraftsSetting(int hSite, string typeMap, object[] maps, AppComHelper.VP vp, DraftMP dmp)
    {
      // Hands a finished site to the task. The main map's edit and view flags are turned off;
      // hSite, typeMap and maps are stored on myTask; any selection is cleared and the window
      // redrawn. Then the drafts panel opens for vp with dmp, and the main panel is hidden.
      if (MapAccess.mapGetSiteEditFlag(this.hMap, this.hMap) == 1)
      {
        MapAccess.mapSetSiteEditFlag(this.hMap, this.hMap, 0);
      }
      if (MapAccess.mapGetSiteViewFlag(this.hMap, this.hMap) == 1)
      {
        MapAccess.mapSetSiteViewFlag(this.hMap, this.hMap, 0);
      }
      myTask.HSite = hSite;
      myTask.typemap = typeMap;
      myTask.HMaps = maps;
      if (myTask.MapWindow.IsObjectSelected() != 0)
      {
        myTask.MapWindow.ClearSelect();
      }
      myTask.MapWindow.UpdateWindow();
      myTask.CmDraftsPanel(vp, dmp);
      myTask.VisibleMainPanel = false;
    }

    /// <summary>
    /// Установка сообщения в панораме
    /// </summary>
    /// <param name="mess">Сообщение</param>
    private void SetMessage(string mess)
    {
      myTask.MapWindow.SetMessage(mess);
    }
    #endregion

    #region Функции для геопункты в базе

    /// <summary>
    /// Копирует выделенные объекты в базу
    /// </summary>
    public void AddGeoBasesFromMap()
    {
      // Copies selected points with codes 40120 or 40130 to the database through MSF.Insert2Base:
      // name (9), type (25), centre (26) and the first point rounded to 2 decimals. 40110 points
      // are not copied. A false result from Insert2Base stops the whole scan.
      if (MapAccess.mapGetTotalSelectFlag(this.hMap) > 0)
      {
        int h = MapAccess.mapCreateObject(this.hMap, 1, KIND.IDDOUBLE2, 0);
        try
        {
          SEEKTYPE seekType = SEEKTYPE.FIRST;
          while (MapAccess.mapTotalSeekObject(this.hMap, h, seekType) > 0)
          {
            seekType = SEEKTYPE.NEXT;
            if (MapAccess.mapObjectLocal(h) == OBJLOCAL.POINT)
            {
              int excode = MapAccess.mapObjectExcode(h);
              if (excode == 40120 || excode == 40130)
              {
                int semNumber = MapAccess.mapSemanticNumber(h, 9);
                string pname = semNumber > 0 ? MapAccess.netSemanticValue(h, semNumber) : string.Empty;
                semNumber = MapAccess.mapSemanticNumber(h, 25);
                string punkt_type = semNumber > 0 ? MapAccess.netSemanticValue(h, semNumber) : string.Empty;
                semNumber = MapAccess.mapSemanticNumber(h, 26);
                string center = semNumber > 0 ? MapAccess.netSemanticValue(h, semNumber) : string.Empty;
                DOUBLEPOINT doublepoint = MapAccess.mapPointPlane(h, 1, 0).Round(2);
                if (!MSF.Insert2Base(pname, punkt_type, center, doublepoint))
                {
                  break;
                }
              }
            }
          }
        }
        finally
        {
          MapAccess.mapFreeObject(h);
        }
      }
    }

    /// <summary>
    /// Получить все геопункты из указанной карты
    /// </summary>
    /// <param name="fileName">Путь к файлу карты</param>
    /// <returns>Геопункты</returns>
    public object[] GetGeoBasesFromMap(string fileName)
    {
      // Opens fileName as a site, reads the POINT objects of layer LAYER2423, and returns one
      // object[] per point, or null when there are none. A site that fails to open throws before
      // any handle is created.
      List<object[]> arraySet = new List<object[]>();

      int siteHandle = MapAccess.mapOpenSiteForMap(this.hMap, fileName, 0);
      if (siteHandle == 0)
      {
        throw new Exception("Ошибка \"Карты ГП\"");
      }
      int context = MPLF.CreateSiteSelectContext(this.hMap, siteHandle, OBJLOCAL.POINT, "LAYER2423");
      int hObj = MapAccess.mapCreateSiteObject(this.hMap, siteHandle, KIND.IDDOUBLE2, 0);
      try
      {
        SEEKTYPE seekType = SEEKTYPE.FIRST;
        while (MapAccess.mapSeekSiteSelectObject(this.hMap, siteHandle, hObj, context, seekType) != 0)
        {
          seekType = SEEKTYPE.NEXT;
          if (MapAccess.mapObjectExcode(hObj) == 40120 || MapAccess.mapObjectExcode(hObj) == 40130)
          {
            // Row layout: 0, name, type, centre, X, Y, centre state (semantic 24 present), true,
            // zone (20), coordinate system (21), centre type (23). A missing numeric semantic
            // gives -1.
            int semNumber = MapAccess.mapSemanticNumber(hObj, 20);
            int msk_zone = semNumber > 0 ? MapAccess.netSemanticLongValue(hObj, semNumber) : -1;
            semNumber = MapAccess.mapSemanticNumber(hObj, 21);
            int system_coordinate = semNumber > 0 ? MapAccess.netSemanticLongValue(hObj, semNumber) : -1;
            semNumber = MapAccess.mapSemanticNumber(hObj, 23);
            int center_type = semNumber > 0 ? MapAccess.netSemanticLongValue(hObj, semNumber) : -1;
            bool state_centr = MapAccess.mapSemanticNumber(hObj, 24) > 0;
            semNumber = MapAccess.mapSemanticNumber(hObj, 9);
            string pname = semNumber > 0 ? MapAccess.netSemanticValue(hObj, semNumber) : string.Empty;
            semNumber = MapAccess.mapSemanticNumber(hObj, 25);
            string punkt_type = semNumber > 0 ? MapAccess.netSemanticValue(hObj, semNumber) : string.Empty;
            semNumber = MapAccess.mapSemanticNumber(hObj, 26);
            string center = semNumber > 0 ? MapAccess.netSemanticValue(hObj, semNumber) : string.Empty;
            decimal msk_X = AppComHelper.MSF.ConvertToDecimal(MapAccess.mapXPlane(hObj, 1, 0));
            decimal msk_Y = AppComHelper.MSF.ConvertToDecimal(MapAccess.mapYPlane(hObj, 1, 0));
            arraySet.Add(new object[] { 0, pname, punkt_type, center, msk_X, msk_Y, state_centr, true, msk_zone, system_coordinate, center_type });
          }
          // 40110 points are returned only when semantic 24 is present, with empty type and
          // centre, false in the eighth slot and -1 in the numeric fields.
          if (MapAccess.mapObjectExcode(hObj) == 40110)
          {
            bool state_centr = MapAccess.mapSemanticNumber(hObj, 24) > 0;
            int semNumber = MapAccess.mapSemanticNumber(hObj, 9);
            string pname = semNumber > 0 ? MapAccess.netSemanticValue(hObj, semNumber) : string.Empty;
            decimal msk_X = AppComHelper.MSF.ConvertToDecimal(MapAccess.mapXPlane(hObj, 1, 0));
            decimal msk_Y = AppComHelper.MSF.ConvertToDecimal(MapAccess.mapYPlane(hObj, 1, 0));
            if (state_centr)
            {
              arraySet.Add(new object[] { 0, pname, String.Empty, String.Empty, msk_X, msk_Y, state_centr, false, -1, -1, -1});
            }
          }
        }
      }
      finally
      {
        MapAccess.mapFreeObject(hObj);
        MapAccess.mapDeleteSelectContext(context);
      }
      MapAccess.mapCloseSiteForMap(this.hMap, siteHandle);
      if (arraySet.Count > 0)
      {
        return arraySet.ToArray();
      }
      return null;
    }

    #endregion

    #region Разное для панорамы

    /// <summary>
    /// Выделение точки на плане
    /// </summary>
    /// <param name="dpoint">Координаты точки</param>
    public void SelectPointOnPlan(DOUBLEPOINT dpoint)
    {
      Point point = new Point();
      ImpClass.panViewMapPoint(myTask.mapDoc, ref dpoint, ref point);
    }

    /// <summary>
    /// Shortcut that writes into the main map itself, used as both map and site.
    /// </summary>
    public void CreateObjectOnPlan(ClassBorder border, List<AppComHelper.SEMANTIC> semantics, bool draftDef)
    {
      CreateObjectOnPlan(hMap, hMap, border, semantics, draftDef);
    }
    
    /// <summary>
    /// Создать объект на плане
    /// </summary>
    /// <param name="border">Контуры</param>
    /// <param name="semantics">Семантики</param>
    /// <param name="draftDef">Производить ли действие для повторяющихся значений Чертежа</param>
    public void CreateObjectOnPlan(int hMap, int hSite, ClassBorder border, List<AppComHelper.SEMANTIC> semantics, bool draftDef)
    {
      // Creates one map object per contour of border in site hSite. An Empty border creates
      // nothing, and any exception is logged rather than thrown.
      try
      {
        if (border.Empty)
        {
          return;
        }

        bool MultyEnabled = border.ContourCount > 1;
        bool MultyType = false;
        // The TypeObject semantic decides the numbering: only Cadastral and SubCadastral borders
        // with more than one contour get contour indexes.
        var key = semantics.Find(p => p.Type == AppComHelper.SemanticType.TypeObject);
        if ((AppComHelper.ObjType)key.Value == AppComHelper.ObjType.Cadastral || (AppComHelper.ObjType)key.Value == AppComHelper.ObjType.SubCadastral)
        {
          MultyType = true;
        }

        int index = 0;
        foreach (ClassContour contour in border.Contours)
        {
          // Each contour works on its own copy of the list, so an index added for one contour
          // reaches neither the next contour nor the caller's list.
          AppComHelper.SEMANTIC[] semanticsArray = new AppComHelper.SEMANTIC[semantics.Count];

          semantics.CopyTo(semanticsArray);
          List<AppComHelper.SEMANTIC> semanticsList = new List<AppComHelper.SEMANTIC>(semanticsArray);

          if (MultyEnabled && MultyType)
          {
            // Indexes start at 1: a three-contour cadastral gets 1, 2 and 3. For other borders
            // index stays 0, and 0 is passed to CreateObject.
            semanticsList.Add(new AppComHelper.SEMANTIC(AppComHelper.SemanticType.Conture_index, ++index));
          }
          int Excode = MPLF.GetExcode(semanticsList, contour.TypeContour, contour.LType);
          OBJLOCAL local = OBJLOCAL.ALL;
          switch (contour.TypeContour)
          {
            case AppComHelper.ContourType.Line:
              local = OBJLOCAL.LINE;
              break;
            case AppComHelper.ContourType.Point:
              local = OBJLOCAL.POINT;
              break;
            case AppComHelper.ContourType.Square:
              local = OBJLOCAL.SQUARE;
              break;
          }
          // Contour types other than Line, Point and Square are skipped.
          if (local != OBJLOCAL.ALL)
          {
            MPLF.CreateObject(hMap, hSite, Excode, local, semanticsList, contour, draftDef, index);
          }
        }
      }
      catch (Exception ex)
      {
        MSF.WriteError("CreateObjectOnPlan", ex, false);
      }
    }
    #endregion

    #region Менеджер карт ГП

    /// <summary>
    /// Сохраняем карту ГП на диске
    /// </summary>
    /// <param name="id">Идентификатор ГП</param>
    /// <returns>Путь к файлу</returns>
    public string SaveSGPMap(int id)
    {
      // Reads the stored body of SGP map id. When it is null, a ClassMap is rebuilt from MAP_ID,
      // MAP_NAME, RSC and RSC_NAME, serialized to XML and written back, so later calls read BODY
      // directly.
      byte[] BODY = AppComHelper.MSF.ConvertToBytes(AppComHelper.MSF.SelectObj("select BODY from tsgp where id = :0", new object[] { id }));
      if (BODY == null)
      {
        object[] data = MSF.SelectColums("select MAP_ID, MAP_NAME, RSC, RSC_NAME from tsgp where id = :0",
          new object[] { id });

        if (data != null)
        {
          int MAP_ID = MSF.ConvertToInt32(data[0]);
          string MAP_NAME = MSF.ConvertToString(data[1]);
					MainDll.general.ClassMap map = new MainDll.general.ClassMap(MAP_ID, MAP_NAME, 0)
					{
						Rsc_Name = MSF.ConvertToString(data[3]),
						Rsc = MSF.ConvertToBytes(data[2])
					};

					BODY = AppComHelper.MSF.SerializeObj2XML(map, false, false);
          MSF.ExecNonQuery("update tsgp set BODY = :0 where ID = :1", new object[] { BODY, id });
        }
      }

      // The body is deserialized to a ClassMap and saved under TempPath\SGP\, and the path of its
      // .sit file, named by the map's Type, is returned. No body, or a body that is not a
      // ClassMap, gives an empty string.
      if (BODY != null)
      {
        if (!Directory.Exists(MSF.TempPath + @"SGP\"))
        {
          Directory.CreateDirectory(MSF.TempPath + @"SGP\");
        }

        object obj = MSF.DeserializeXML2Obj(BODY, typeof(MainDll.general.ClassMap), false, false);
        if (obj is MainDll.general.ClassMap)
        {
          string dir = MSF.TempPath + @"SGP\";
          (obj as MainDll.general.ClassMap).SaveFile(dir, 0);

          return dir + (obj as MainDll.general.ClassMap).Type + ".sit";
        }
      }
      return string.Empty;
    }

    /// <summary>
    /// Вставка карты СГП в базу
    /// </summary>
    /// <param name="id">0 - добавить в справочник; id - обновить существующею</param>
    /// <param name="name">Наименование СГП</param>
    /// <param name="fileName">Имя файла СГП</param>
    public bool InsertSGPMap(int id, string name, string fileName)
    {
      // The site is opened only to read its resource name, then closed. The resource file must lie
      // beside fileName; otherwise false is returned and nothing is stored.
      int siteHandle = MapAccess.mapOpenSiteForMap(this.hMap, fileName, 0);
      string rscName = MapAccess.netGetRscName(MapAccess.mapGetRscIdent(this.hMap, siteHandle));
      MapAccess.mapCloseSiteForMap(this.hMap, siteHandle);
      string rscPath = Path.GetDirectoryName(fileName) + "\\" + rscName;
      if (System.IO.File.Exists(rscPath))
      {
				string basePath = Path.GetDirectoryName(fileName) + "\\" + Path.GetFileNameWithoutExtension(fileName);
        // The .sit, .shd, .sda and .sse files that share fileName's base name, plus the resource
        // file, are read into the ClassMap, whose Type is that base name. SaveSGPMap later writes
        // the map back out under that Type.
        MainDll.general.ClassMap map = new MainDll.general.ClassMap
        {
          Type = Path.GetFileNameWithoutExtension(fileName),
          Sit = AppComHelper.MSF.FileToBlob(basePath + ".sit"),
          Shd = AppComHelper.MSF.FileToBlob(basePath + ".shd"),
          Sda = AppComHelper.MSF.FileToBlob(basePath + ".sda"),
          Sse = AppComHelper.MSF.FileToBlob(basePath + ".sse"),
          Rsc_Name = rscName,
          Rsc = AppComHelper.MSF.FileToBlob(rscPath)
        };
        byte[] BODY = AppComHelper.MSF.SerializeObj2XML(map, false, false);
        if (BODY != null)
        {
          // id 0 inserts a new row with the name; any other id updates that row's body and name.
          // true is returned once the resource file exists, whether or not serialization produced
          // a body.
          if (id == 0)
          {
            AppComHelper.MSF.SelectSeq("insert into tsgp (NAME, BODY) values (:0, :1)", new object[]
                          {
                                        name,
                                        BODY
                          });
          }
          else
          {
            AppComHelper.MSF.ExecNonQuery("update tsgp set BODY = :0, NAME = :1 where ID = :2", new object[]
                          {
                                        BODY,
                                        name,
                                        id
                          });
          }
        }
        return true;
      }
      return false;
    }
    #endregion
  }
}
