/*
 * Static helpers over the MapAccess map API. They turn map objects into ClassBorder, ClassContour
 * and ClassPolygon geometry, write semantics back, build new title, point, line and area objects
 * in a site, and map object, contour and land types to excodes. Most creators follow one order:
 * create a site object, append semantics, register it with an excode and locality, append points
 * per sub-object (creating each later sub-object before its points), commit, read the key, and
 * free the handle in a finally block, so callers keep only the integer key. The readers use
 * 1-based point numbers inside 0-based sub-objects and round coordinates to two decimals. The
 * static w and h are shared by every mapSetScale call, and the remaining helpers compute extents,
 * scales and select contexts, move map files between the database and disk, and close, reopen or
 * copy sites and objects.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;

using AppComHelper;
using MainDll;
using MainDll.general;

namespace IxroTor
{
	public class MPLF
	{
		#region Variables
		/// <summary>
		/// Width and height handed by ref to mapSetViewScale on each mapSetScale call; being
		/// static, they carry over between calls and between maps until mapSetScale resets them to
		/// 0 for small scales.
		/// </summary>
		public static int w;
		public static int h;
		#endregion

		#region Functions

		/// <summary>
		/// Returns the larger of two ratios, each being a frame side times 1000 times k over the
		/// matching pixel side, so the whole frame fits with a margin of k. Example: a frame 200
		/// high and 300 wide, size 400 by 400, k 1.2: height gives round(240000/400) = 600, width
		/// gives round(360000/400) = 900, so 900 is returned. The default 1.2f is a float literal,
		/// so k is the double nearest that float, a hair above 1.2.
		/// </summary>
		public static int GetScale(DFrame frame, Size size, double k = 1.2f)
		{
			int scl_H = (int)Math.Round(((frame.Height * 1000) * k) / size.Height);
			int scl_W = (int)Math.Round(((frame.Width * 1000) * k) / size.Width);
			return scl_H > scl_W ? scl_H : scl_W;
		}

		/// <summary>
		/// Получить из строки сертификата фамилию и инициалы 
		/// </summary>
		/// <param name="subject">Строка идентификатора сертификата</param>
		/// <returns>Фамилия и инициалы владельца сертификата</returns>
		public static string GetCertFIO(string subject)
		{
			// Each comma-separated part is trimmed and split at '='. Only the SN, G and CN keys
			// are kept, a later duplicate key overwrites an earlier one, and a value that itself
			// holds a comma or '=' is cut at it.
			string surname = string.Empty;
			string givenName = string.Empty;
			string cn = string.Empty;

			foreach (string f in subject.Split(','))
			{
				string[] ff = f.Trim().Split('=');
				if (ff[0].Trim() == "SN")
					surname = ff[1].Trim();
				if (ff[0].Trim() == "G")
					givenName = ff[1].Trim();
				if (ff[0].Trim() == "CN")
					cn = ff[1].Trim();
			}

			// Without an SN part the CN value is returned, which is empty when CN is missing too.
			// Example: "CN=X, SN=A, G=B C" gives "A B C", "CN=X" alone gives "X", and SN without G
			// leaves a trailing space.
			if (string.IsNullOrEmpty(surname))
				return cn;
			else
				return string.Format("{0} {1}", surname, givenName);
		}

		/// <summary>
		/// Создает ClassMultiContour на основе Map-Объекта
		/// </summary>
		/// <param name="aObj">Указатель на Объект Карты</param>
		/// <returns>ClassMultyContour</returns>
		public static ClassBorder CreateMultiContour(int aObj, bool cadastral = false)
		{
			int polyCount = MapAccess.mapPolyCount(aObj);

			if (polyCount > 0)
			{
				OBJLOCAL type = MapAccess.mapObjectLocal(aObj);
				List<ClassPolygon> polygons = new List<ClassPolygon>(polyCount);

				for (int j = 0; j < polyCount; j++)
				{
					int pointCount = MapAccess.mapPointCount(aObj, j);

					if (type == OBJLOCAL.SQUARE && pointCount < 4)
					{
						MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в площадном объекте не может быть меньше 3", j.ToString()));
						continue;
					}

					if (type == OBJLOCAL.LINE && pointCount < 2)
					{
						MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в линейном объекте не может быть меньше 2", j.ToString()));
						continue;
					}

					if (type == OBJLOCAL.POINT && pointCount != 1)
					{
						MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в точечном объекте не равно 1", j.ToString()));
						continue;
					}

					ClassPolygon poly = new ClassPolygon();
					// Point numbers passed to mapPointPlane are 1-based, while the sub-object
					// index j is 0-based.
					for (int i = 0; i < pointCount; i++)
						poly.Points.Add(new ClassPoint(MapAccess.mapPointPlane(aObj, i + 1, j).Round(2)));

					// Area rings are forced clockwise unless cadastral is set, in which case the
					// stored direction is kept.
					if (type == OBJLOCAL.SQUARE && !cadastral)
						poly.SetDirection(DIRECTION.Clockwise);
						
					polygons.Add(poly);
				}

				// если полигон площадочный, то создаем из него ClassMultiContour
				if (type == OBJLOCAL.SQUARE)
					return MSF.GetMultiContourByPolys(polygons);

				// если полигон линейный, или точечный, то возвращаем контур с одним полигоном.
				List<ClassContour> contours = new List<ClassContour>();
				// Every kept polygon goes into this single contour, so a line object with several
				// sub-objects yields one contour holding several polygons.
				contours.Add(new ClassContour(polygons));
				return new ClassBorder(contours);
			}

			return new ClassBorder();
		}

		/// <summary>
		/// Создает list ClassContour на основе Map-Объекта
		/// </summary>
		/// <param name="aObj">Указатель на Объект Карты</param>
		/// <returns>list ClassContour</returns>
		public static List<ClassContour> CreateListContour(int aObj, bool cadastral = false)
		{
			// Unlike CreateMultiContour, each kept sub-object becomes its own one-polygon
			// ClassContour tagged with a land type from the object's excode. The list is empty,
			// not null, when nothing is kept.
			List<ClassContour> contours = new List<ClassContour>();

			int polyCount = MapAccess.mapPolyCount(aObj);
			if (polyCount > 0)
			{
				OBJLOCAL type = MapAccess.mapObjectLocal(aObj);

				for (int j = 0; j < polyCount; j++)
				{
					int pointCount = MapAccess.mapPointCount(aObj, j);

					if (type == OBJLOCAL.SQUARE && pointCount < 4)
					{
						MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в площадном объекте не может быть меньше 3", j.ToString()));
						continue;
					}

					if (type == OBJLOCAL.LINE && pointCount < 2)
					{
						MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в линейном объекте не может быть меньше 2", j.ToString()));
						continue;
					}

					// For point objects, a wrong count is skipped only when the object has more
					// than one sub-object; a single-polygon point object is kept whatever its
					// count.
					if (type == OBJLOCAL.POINT && pointCount != 1 && polyCount != 1)
					{
						MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в точечном объекте не равно 1", j.ToString()));
						continue;
					}

					ClassPolygon poly = new ClassPolygon();
					for (int i = 0; i < pointCount; i++)
						poly.Points.Add(new ClassPoint(MapAccess.mapPointPlane(aObj, i + 1, j).Round(2)));


					if (type == OBJLOCAL.SQUARE && !cadastral)
						poly.SetDirection(DIRECTION.Clockwise);

					ClassContour contour = new ClassContour(poly);

					// The excode is the same on every pass, so all contours of one object get the
					// same land type. Example: 20001004, which GetExcode gives for an existing
					// New_Parcel or Part_of_Parcel contour with Suburban, maps back to Suburban; a
					// code not listed gives None.
					switch (MapAccess.mapObjectExcode(aObj))
					{
						case 20001001:
						case 20001002:
							contour.LType = LandType.Agricultural;
							break;
						case 20001004:
							contour.LType = LandType.Suburban;
							break;
						case 20001005:
							contour.LType = LandType.Undistributed;
							break;
						default:
							contour.LType = LandType.None;
							break;
					}

					contours.Add(contour);
				}
			}

			 return contours;
		}

		/// <summary>
		/// Устанавливает семантику объекта (объект - контейнер)
		/// </summary>
		/// <param name="aObj">промежуточный map-объект</param>
		/// <param name="type">тип контейнера</param>
		/// <param name="id">идентификатор контейнера (ez_gid)</param>
		/// <param name="subGuid">guid объекта</param>
		/// <param name="conGuid">guid контура</param>
		/// <param name="k">код контура</param>
		public static void SetSemantic(int aObj, AppComHelper.ObjType type, int id, Guid objGuid, Guid subGuid, Guid conGuid, int k = 0)
		{
			// The id goes under 34008 for the parcel types and under 34009 for Oks_on_Land_Parcel
			// and Construction. For any other type semCode stays 0, and that is the code passed to
			// mapSemanticUpdate.
			if (id > 0)
			{
				int semCode = 0;
				switch (type)
				{
					case ObjType.Parcel:
					case ObjType.New_Parcel:
					case ObjType.Part_of_Parcel:
					case ObjType.Part_of_Contour:
						semCode = 34008;
						break;
					case ObjType.Oks_on_Land_Parcel:
					case ObjType.Construction:
						semCode = 34009;
						break;
				}

				MapAccess.mapSemanticUpdate(aObj, semCode, id.ToString(), 18);
			}

			// Each non-empty Guid is written in its default 36-character form under its own code:
			// 34005 for objGuid and 34006 for subGuid.
			if (objGuid != Guid.Empty)
				MapAccess.mapSemanticUpdate(aObj, 34005, objGuid.ToString(), 256);

			if (subGuid != Guid.Empty)
				MapAccess.mapSemanticUpdate(aObj, 34006, subGuid.ToString(), 256);

			// Code 34007 takes the contour Guid when there is one, otherwise a positive k;
			// CreateContour later reads such a non-Guid value back as its index.
			if (conGuid != Guid.Empty)
				MapAccess.mapSemanticUpdate(aObj, 34007, conGuid.ToString(), 256);
			else if (k > 0)
				MapAccess.mapSemanticUpdate(aObj, 34007, k.ToString(), 256);

			MapAccess.mapCommitObject(aObj);
		}

		/// <summary>
		/// Создает класс контура из map-объекта появившегося при работе с картой
		/// </summary>
		/// <param name="aObj">входящий map-объект</param>
		/// <param name="index">внутренний индкс контура</param>
		/// <returns>контур</returns>
		public static ClassContour CreateContour(int aObj, out int index)
		{
			// index stays 0 unless 34007 holds a value that is not a Guid. null is returned when
			// the object has no sub-objects.
			index = 0;
			ClassContour cont = new ClassContour();

			int polyCount = MapAccess.mapPolyCount(aObj);

			if (polyCount > 0)
			{
				// This mapping is wider than CreateListContour's. It also covers the topographic
				// codes GetExcode returns for new contours: 20000001, 20000003 and 20000004 for a
				// new Parcel, and 20002001 for a new Part_of_Parcel.
				switch (MapAccess.mapObjectExcode(aObj))
				{
					case 20001001:
					case 20001002:
					case 20000001:
					case 20002001:
						cont.LType = LandType.Agricultural;
						break;
					case 20000003:
					case 20001004:
						cont.LType = LandType.Suburban;
						break;
					case 20000004:
					case 20001005:
						cont.LType = LandType.Undistributed;
						break;
					default:
						cont.LType = LandType.None;
						break;
				}

				OBJLOCAL type = MapAccess.mapObjectLocal(aObj);

				for (int j = 0; j < polyCount; j++)
				{
					int pointCount = MapAccess.mapPointCount(aObj, j);

					if (type == OBJLOCAL.SQUARE && pointCount < 4)
					{
						MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в площадном объекте не может быть меньше 3", j.ToString()));
						continue;
					}

					if (type == OBJLOCAL.LINE && pointCount < 2)
					{
						MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в линейном объекте не может быть меньше 2", j.ToString()));
						continue;
					}

					if (type == OBJLOCAL.POINT && pointCount != 1)
					{
						MSF.logWriter(string.Format("Ошибка полигона {0}: количество точек в точечном объекте не равно 1", j.ToString()));
						continue;
					}

					ClassPolygon poly = new ClassPolygon();
					for (int i = 0; i < pointCount; i++)
						poly.Points.Add(new ClassPoint(MapAccess.mapPointPlane(aObj, i + 1, j).Round(2)));

					// Direction is set only for area objects and only for the Krasnoyarsk and
					// Astrakhan VP values; elsewhere the stored order is kept. The first polygon
					// actually added becomes counterclockwise and the rest clockwise, matching
					// UpdateObject(ClassContour). If sub-object 0 was skipped, the first added
					// polygon is a later one.
					VP vp = MSF.GetVP;
					if(vp == VP.Krasnoyarsk || vp == VP.Astrakhan)
					{
						if (type == OBJLOCAL.SQUARE)
						{
							if (cont.Polygons.Count == 0)
								poly.SetDirection(DIRECTION.ContClockwise);
							else
								poly.SetDirection(DIRECTION.Clockwise);
						}
					}
									
					cont.Polygons.Add(poly);
				}

				// получение гуид контура
				Guid guid = Guid.Empty;
				// When 34007 holds a Guid, it becomes the contour's GUID. Otherwise the value,
				// such as a k written by SetSemantic, is returned through index and then
				// overwritten with cont.GUID. When 34007 is absent, cont.GUID is written. In both
				// write cases the commit happens only if the update reports success.
				int m = MapAccess.mapSemanticNumber(aObj, 34007);
				if (m != 0)
				{
					if (Guid.TryParse(MapAccess.netSemanticValue(aObj, m), out guid))
						cont.GUID = guid;
					else
					{
						index = MSF.ConvertToInt32(MapAccess.netSemanticValue(aObj, m));
						if (MapAccess.mapSemanticUpdate(aObj, 34007, cont.GUID.ToString(), 256))
							MapAccess.mapCommitObject(aObj);
					}
				}
				else if (MapAccess.mapSemanticUpdate(aObj, 34007, cont.GUID.ToString(), 256))
					MapAccess.mapCommitObject(aObj);

				return cont;
			}

			return null;
		}

		public static int CreateObjectTitle(int hMap, int hSite, int excode, SEMANTIC semantic, EDGE line)
		{
			return CreateObjectTitle(hMap, hSite, excode, new SEMANTIC[] { semantic }, line);
		}

		public static int CreateObjectTitle(int hMap, int hSite, int excode, SEMANTIC[] semantics, EDGE line)
		{
			// Semantics with a non-zero code are appended, and code 9 also becomes the title text,
			// centred horizontally and vertically; a null array gives a title with no semantics or
			// text. The title is placed along the two points of line, and the object is freed in
			// finally, also on an exception.
			int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 1);

			try
			{
				#region семантика
				if (semantics != null)
				{
					foreach (var semantic in semantics)
					{	
						if (semantic.Code != 0)
						{
							MapAccess.mapAppendSemantic(aObj, semantic.Code, MSF.ConvertToString(semantic.Value), 255);
						}

						// если есть семантика содержимого, значит это надпись.
						if (semantic.Code == 9)
						{
							MapAccess.netPutText(aObj, MSF.ConvertToString(semantic.Value), 0);
							MapAccess.mapPutTextHorizontalAlign(aObj, FA.CENTER, 0);
							MapAccess.mapPutTextVerticalAlign(aObj, FA.MIDDLE, 0);
						}
					}
				}
				#endregion

				MapAccess.mapRegisterObject(aObj, excode, OBJLOCAL.TITLE);
				MapAccess.mapAppendPointPlane(aObj, line.point1, 0);
				MapAccess.mapAppendPointPlane(aObj, line.point2, 0);
				MapAccess.mapCommitObject(aObj);
				return MapAccess.mapObjectKey(aObj);
			}
			finally
			{
				MapAccess.mapFreeObject(aObj);
			}
		}

		public static int CreateObjectPoint(int hMap, int hSite, int excode, SEMANTIC semantic, DOUBLEPOINT point, int gangKey = -1)
		{
			return CreateObjectPoint(hMap, hSite, excode, new SEMANTIC[] { semantic }, point, gangKey);
		}

		public static int CreateObjectPoint(int hMap, int hSite, int excode, SEMANTIC[] semantics, DOUBLEPOINT point, int gangKey = -1)
		{
			int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 0);

			try
			{
				#region семантика
				if (semantics != null)
				{
					foreach (var semantic in semantics)
					{
						if (semantic.Type == SemanticType.Code)
							MSF.ConvertToInt32(semantic.Value);
					}

					// Each Title-type semantic also creates a separate title object with excode
					// 40105002, before the point itself is registered; that title's key is
					// discarded.
					foreach (var semantic in semantics)
					{
						// создание надписи
						if (semantic.Type == SemanticType.Title)
							CreateObjectTitle(hMap, hSite, 40105002, semantic, new EDGE(point.PointInc(1, 1), point.PointInc(1, 2)));

						if (semantic.Code != 0)
						{
							MapAccess.mapAppendSemantic(aObj, semantic.Code, MSF.ConvertToString(semantic.Value), 255);
						}
					}
				}
				#endregion

				MapAccess.mapRegisterObject(aObj, excode, OBJLOCAL.POINT);
				MapAccess.mapAppendPointPlane(aObj, point, 0);
				MapAccess.mapCommitObject(aObj);

				#region засечка
				// A gangKey of -1 writes nothing, 0 stores the new object's own key under 32803,
				// and any other value is stored as given. Passing the key returned for a group's
				// first object to later calls therefore gives the whole group the same 32803
				// value.
				if (gangKey != -1)
				{
					if (gangKey == 0)
						gangKey = MapAccess.mapObjectKey(aObj);

					MapAccess.mapAppendSemantic(aObj, 32803, MSF.ConvertToString(gangKey), 255);
					MapAccess.mapCommitObject(aObj);
				}
				#endregion

				return MapAccess.mapObjectKey(aObj);
			}
			finally
			{
				MapAccess.mapFreeObject(aObj);
			}
		}

		public static int CreateObjectLine(int hMap, int hSite, int excode, SEMANTIC semantic, List<ClassPoint> points, int gangKey = -1)
		{
			return CreateObjectLine(hMap, hSite, excode, new SEMANTIC[] { semantic }, points, gangKey);
		}

		public static int CreateObjectLine(int hMap, int hSite, int excode, SEMANTIC[] semantics, List<ClassPoint> points, int gangKey = -1)
		{
			// Points go into sub-object 0 in list order with no count check. A null list throws
			// after the object exists, and finally still frees it. The 32803 grouping works as in
			// CreateObjectPoint.
			int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 0);

			try
			{
				#region семантика
				if (semantics != null)
				{
					foreach (var semantic in semantics)
					{
						if (semantic.Code != 0)
						{							
							MapAccess.mapAppendSemantic(aObj, semantic.Code, MSF.ConvertToString(semantic.Value), 255);
						}
					}
				}
				#endregion

				MapAccess.mapRegisterObject(aObj, excode, OBJLOCAL.LINE);
				for (int i = 0; i < points.Count; i++)
					MapAccess.mapAppendPointPlane(aObj, points[i].Coord, 0);

				MapAccess.mapCommitObject(aObj);

				#region засечка
				if (gangKey != -1)
				{
					if (gangKey == 0)
						gangKey = MapAccess.mapObjectKey(aObj);

					MapAccess.mapAppendSemantic(aObj, 32803, MSF.ConvertToString(gangKey), 255);
					MapAccess.mapCommitObject(aObj);
				}
				#endregion                               

				return MapAccess.mapObjectKey(aObj);
			}
			finally
			{
				MapAccess.mapFreeObject(aObj);
			}

		}

		public static int CreateObjectSquare(int hMap, int hSite, int excode, SEMANTIC semantic, List<ClassPoint> points, int gangKey = -1)
		{
			return CreateObjectSquare(hMap, hSite, excode, new SEMANTIC[] { semantic }, points, gangKey);
		}

		public static int CreateObjectSquare(int hMap, int hSite, int excode, SEMANTIC[] semantics, List<ClassPoint> points, int gangKey = -1)
		{
			// The ring is written exactly as given: no closing point is added and no direction is
			// set here. The 32803 grouping works as in CreateObjectPoint.
			int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 0);

			try
			{
				#region семантика
				if (semantics != null)
				{
					foreach (var semantic in semantics)
					{
						if (semantic.Code != 0)
						{							
							MapAccess.mapAppendSemantic(aObj, semantic.Code, MSF.ConvertToString(semantic.Value), 255);
						}
					}
				}
				#endregion

				MapAccess.mapRegisterObject(aObj, excode, OBJLOCAL.SQUARE);
				foreach (var point in points)
					MapAccess.mapAppendPointPlane(aObj, point.Coord, 0);

				MapAccess.mapCommitObject(aObj);

				#region засечка
				if (gangKey != -1)
				{
					if (gangKey == 0)
						gangKey = MapAccess.mapObjectKey(aObj);

					MapAccess.mapAppendSemantic(aObj, 32803, MSF.ConvertToString(gangKey), 255);
					MapAccess.mapCommitObject(aObj);
				}
				#endregion                               

				return MapAccess.mapObjectKey(aObj);
			}
			finally
			{
				MapAccess.mapFreeObject(aObj);
			}

		}

		/// <summary>
		/// Land type matters only for new contours of Parcel, New_Parcel and Part_of_Parcel, and
		/// for existing contours of the last two; an existing Parcel always gives 20001002. A
		/// contour type not handled in a nested switch falls to break and returns 0, for example
		/// Build_Record or ConstRec with Required. Some codes are shared: 40051000 for existing
		/// Oks_on_Land_Parcel and Construction, and 40061000 for their required contours and for
		/// Limit_Object.
		/// </summary>
		public static int GetExcode(ObjType objType, ContourType conType, LandType landType)
		{
			switch (objType)
			{
				case ObjType.Oks_on_Land_Parcel:
					switch (conType)
					{
						case ContourType.New:
							return 40011000; //топографический
						case ContourType.Exists:
							return 40051000; //в ГКН
						case ContourType.Required:
							return 40061000; //запрашиваемый
					}
					break;

				case ObjType.Construction:
					switch (conType)
					{
						case ContourType.New:
							return 40021000; //топографический
						case ContourType.Exists:
							return 40051000; //в ГКН
						case ContourType.Required:
							return 40061000; //запрашиваемый
					}
					break;

				case ObjType.Contours_Disposal:
				case ObjType.Land_Without_Border:
					switch (conType)
					{
						case ContourType.New:
							return 72351001; //топографический
						case ContourType.Exists:
							return 40071001; //в ГКН
						case ContourType.Required:
							return 40062200; //запрашиваемый
					}
					break;

				case ObjType.Parcel:
					switch (conType)
					{
						case ContourType.New:
							switch (landType)
							{
								case LandType.Agricultural:
									return 20000001; // топографический сельхоз
								case LandType.Suburban:
									return 20000003; // топографический участок общего пользования черта
								case LandType.Undistributed:
									return 20000004; // топографический вне черты
								default:
									return 20000001; // подразумеваем в черте
							}
						case ContourType.Exists:
							return 20001002; //в ГКН
						case ContourType.Required:
							return 20001003; //запрашиваемый
					}
					break;

				case ObjType.New_Parcel:
					switch (conType)
					{
						case ContourType.New:
							switch (landType)
							{
								case LandType.Agricultural:
									return 20001001; //топографический сельхоз
								case LandType.Suburban:
									return 20000003; // топографический участок общего пользования черта
								case LandType.Undistributed:
									return 20000004; // топографический вне черты
								default:
									return 20001001; //подразумеваем в черте
							}
						case ContourType.Exists:
							switch (landType)
							{
								case LandType.Agricultural:
									return 20001002; //сельхоз
								case LandType.Suburban:
									return 20001004; //в черте
								case LandType.Undistributed:
									return 20001005; //вне черты
								default:
									return 20001002; //подразумеваем в черте
							}
						case ContourType.Required:
							return 20001003; //запрашиваемый
					}
					break;

				case ObjType.Part_of_Parcel:
					switch (conType)
					{
						case ContourType.New:
							switch (landType)
							{
								case LandType.Agricultural:
									return 20002001; // топографический сельхоз
								case LandType.Suburban:
									return 20000003; // топографический участок общего пользования черта
								case LandType.Undistributed:
									return 20000004; // топографический вне черты
								default:
									return 20002001; // подразумеваем в черте
							}
						case ContourType.Exists:
							switch (landType)
							{
								case LandType.Agricultural:
									return 20001002; //сельхоз
								case LandType.Suburban:
									return 20001004; //в черте
								case LandType.Undistributed:
									return 20001005; //вне черты
								default:
									return 20001002; //подразумеваем в черте
							}
						case ContourType.Required:
							return 20001003; //запрашиваемый
					}
					break;
					
				case ObjType.CommonPropEstatesCadNum:
					return 40120;

				case ObjType.Contour_Part_Added:
					return 43100000; // вновь образованная часть контура

				case ObjType.Build_Record:
					switch (conType)
					{
						case ContourType.Exists:
							return 2000000049; // объект ГКН ОКС
						case ContourType.New:
							return 41100000; // проектируемый ОКС
					}
					break;

				case ObjType.ConstRec:
					switch (conType)
					{
						case ContourType.Exists:
							return 2000000049; // объект ГКН ОНС
						case ContourType.New:
							return 41200000; // проектируемый ОНС
					}
					break;

				case ObjType.Included_Parts_Cont:
					return 45400000; // Несколько контуров, объединенных в один
					
				case ObjType.ContourSubParcel:
					return 43300000; // Часть контура, определяющая образование группы земельных участков
					
				case ObjType.Limit_Object:
					return 40061000; // граница объекта капитального строительства (ОНС/ОКС)

				default:
					switch (conType)
					{
						case ContourType.New:
							return 1000000002; // топографический
						case ContourType.Exists:
							return 1000000000; // в ГКН
						case ContourType.Required:
							return 1000000003; // запрашиваемый
					}
					break;
			}
			return 0;
		}

		public static int GetExcode(List<SEMANTIC> semantics, ContourType conType, LandType landType)
		{
			// The last Code semantic wins. Without one the type stays Unknown, and the default
			// branch gives the 1000000000-series codes. A null list throws. The callers draw
			// contours and pass their shape (Line, Point, Square): a drawn contour is a new one.
			ObjType objType = ObjType.Unknown;

			foreach (var semantic in semantics)
			{
				if (semantic.Type == SemanticType.Code)
					objType = (ObjType)MSF.ConvertToInt32(semantic.Value);
			}

			// Values that sort below New in the enum are replaced by New; New and anything after
			// it pass through unchanged.
			return GetExcode(objType, conType < ContourType.New ? ContourType.New : conType, landType);
		}

		public static int CreateObject(int hMap, int hSite, int excode, OBJLOCAL local, List<SEMANTIC> semantics, ClassContour contour, bool draftDef, int k)
		{
			// A CadNum semantic with draftDef set also makes one title, at the centre of the
			// contour frame on a zero-length edge. It is created before the main object is
			// registered, and its key is discarded.
			int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 0);

			try
			{
				// Titles use 40105005 for 45400000, the code GetExcode gives Included_Parts_Cont,
				// and 40105002 otherwise.
				int excodeTitle = 40105002;
				if (excode == 45400000)
					excodeTitle = 40105005;

				#region семантика
				if (semantics != null)
				{
					foreach (var semantic in semantics)
					{
						if (semantic.Code > 0)
						{
							if (semantic.Type == SemanticType.CadNum && draftDef)
							{
								string value = MSF.ConvertToString(semantic.Value);
								DOUBLEPOINT point = contour.Frame.Centre;

								string str = value;
								// A value longer than 13 characters is cut from the colon at index
								// 12, or failing that at 13, and keeps the colon; otherwise the
								// whole value is used. Example: "11:22:3333333:44" has ':' at 13
								// and gives ":44", which becomes ":44(2)" with k = 2;
								// "11:22:333333:44" has it at 12 and also gives ":44".
								if (value.Length > 13)
								{
									if (value.Substring(12, 1) == ":")
										str = value.Substring(12);
									else if (value.Substring(13, 1) == ":")
										str = value.Substring(13);
								}

								if (k > 0)
									str = string.Format("{0}({1})", str, k);

								CreateObjectTitle(hMap, hSite, excodeTitle, new SEMANTIC(SemanticType.Unknown, str), new EDGE(point, point));
							}

							MapAccess.mapAppendSemantic(aObj, semantic.Code, MSF.ConvertToString(semantic.Value), 255);
						}							
					}
				}
				#endregion

				MapAccess.mapRegisterObject(aObj, excode, local);

				// Polygon 0 goes into the main object. Each later polygon needs mapCreateSubject
				// first, so its points land in the new sub-object numbered polyNum. An empty
				// polygon list commits an object without points.
				int polyNum = 0;
				foreach (var polygon in contour.Polygons)
				{
					if (polyNum > 0)
						MapAccess.mapCreateSubject(aObj);

					foreach (var point in polygon.Points)
						MapAccess.mapAppendPointPlane(aObj, point.Coord, polyNum);

					polyNum++;
				}

				MapAccess.mapCommitObject(aObj);
				return MapAccess.mapObjectKey(aObj);
			}
			finally
			{
				MapAccess.mapFreeObject(aObj);
			}
		}

		public static void UpdateObject(int hMap, int aObj, ClassBorder border)
		{
			// Polygons of all contours are flattened into one numbered run of sub-objects, and
			// nothing in the object marks where one contour ends. Only the first VertexCount
			// points of each polygon are written. This method commits but does not free the
			// handle; the caller keeps it.
			MapAccess.mapDeleteSubject(aObj, -1);
			int polyNum = 0;
			foreach (var contour in border.Contours)
			{
				foreach (var polygon in contour.Polygons)
				{
					if (polyNum > 0)
						MapAccess.mapCreateSubject(aObj);

					for (int indexPoint = 0; indexPoint < polygon.VertexCount; indexPoint++)
						MapAccess.mapAppendPointPlane(aObj, polygon.Points[indexPoint].Coord, polyNum);

					polyNum++;
				}
			}
			MapAccess.mapCommitObject(aObj);
		}

		public static void UpdateObject(int hMap, int aObj, ClassContour contour)
		{
			// Directions are set on the caller's own polygons before writing, so the contour
			// passed in changes too. Example: an outer ring and two holes become sub-object 0
			// counterclockwise and sub-objects 1 and 2 clockwise.
			MapAccess.mapDeleteSubject(aObj, -1);
			int polyNum = 0;
			foreach (var polygon in contour.Polygons)
			{
				polygon.SetDirection((polyNum == 0) ? DIRECTION.ContClockwise : DIRECTION.Clockwise);

				if (polyNum > 0)
					MapAccess.mapCreateSubject(aObj);

				for (int indexPoint = 0; indexPoint < polygon.VertexCount; indexPoint++)
					MapAccess.mapAppendPointPlane(aObj, polygon.Points[indexPoint].Coord, polyNum);

				polyNum++;
			}
			MapAccess.mapCommitObject(aObj);
		}

		public static int CreateMultyObjectSquare(int hMap, int hSite, int excode, SEMANTIC[] semantics, ClassBorder mc, bool draftDef)
		{
			// Works like CreateObject but always builds an area object, uses title excode 40105002
			// and adds no (k) suffix. The title sits at the centre of the border's frame, and
			// every polygon of every contour becomes the next sub-object.
			int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 0);

			try
			{
				#region семантика
				if (semantics != null)
				{
					foreach (var semantic in semantics)
					{
						if (semantic.Code > 0)
						{
							if (semantic.Type == SemanticType.CadNum && draftDef)
							{
								string value = MSF.ConvertToString(semantic.Value);
								DOUBLEPOINT point = mc.Frame.Centre;

								string str = value;
								if (value.Length > 13)
								{
									if (value.Substring(12, 1) == ":")
										str = value.Substring(12);
									else if (value.Substring(13, 1) == ":")
										str = value.Substring(13);
								}

								CreateObjectTitle(hMap, hSite, 40105002, new SEMANTIC(SemanticType.Unknown, str), new EDGE(point, point));
							}

							MapAccess.mapAppendSemantic(aObj, semantic.Code, MSF.ConvertToString(semantic.Value), 255);
						}
					}
				}
				#endregion

				MapAccess.mapRegisterObject(aObj, excode, OBJLOCAL.SQUARE);
				int polyNum = 0;
				foreach (var contour in mc.Contours)
				{
					foreach (var polygon in contour.Polygons)
					{
						if (polyNum > 0)
							MapAccess.mapCreateSubject(aObj);

						foreach (var point in polygon.Points)
							MapAccess.mapAppendPointPlane(aObj, point.Coord, polyNum);

						polyNum++;
					}
				}
				MapAccess.mapCommitObject(aObj);
				return MapAccess.mapObjectKey(aObj);
			}
			finally
			{
				MapAccess.mapFreeObject(aObj);
			}
		}

		public static int CreateObjectSquare(int hMap, int hSite, int excode, SEMANTIC[] semantics, ClassContour contour)
		{
			// Semantics with a positive code are appended as they are. The rest are only read for
			// their Ege and Code types, and the last of each wins.
			int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 0);

			try
			{
				#region семантика
				if (semantics != null)
				{
					int ege = 0;
					ObjType objType = ObjType.Unknown;

					foreach (var semantic in semantics)
					{
						if (semantic.Code > 0)
						{
							MapAccess.mapAppendSemantic(aObj, semantic.Code, MSF.ConvertToString(semantic.Value), 255);
						}
						else
						{
							if (semantic.Type == SemanticType.Ege)
								ege = MSF.ConvertToInt32(semantic.Value);

							if (semantic.Type == SemanticType.Code)
								objType = (ObjType)MSF.ConvertToInt32(semantic.Value);
						}
					}

					// The Ege value is stored only when both an object type and a non-zero Ege
					// were found. It goes under 34200 for Oks_on_Land_Parcel, 34201 for
					// Construction and 34100 for the parcel types; any other type writes nothing.
					if (objType != ObjType.Unknown && ege != 0)
					{
						int semCode = 0;
						switch (objType)
						{
							case ObjType.Oks_on_Land_Parcel:
								semCode = 34200;
								break;
							case ObjType.Construction:
								semCode = 34201;
								break;
							case ObjType.Parcel:
							case ObjType.New_Parcel:
							case ObjType.Part_of_Parcel:
								semCode = 34100;
								break;
						}

						if (semCode > 0)
							MapAccess.mapAppendSemantic(aObj, semCode, MSF.ConvertToString(ege), 255);
					}
				}
				#endregion

				MapAccess.mapRegisterObject(aObj, excode, OBJLOCAL.SQUARE);
				int polyNum = 0;
				foreach (var polygon in contour.Polygons)
				{
					if (polyNum > 0)
						MapAccess.mapCreateSubject(aObj);

					foreach (var point in polygon.Points)
						MapAccess.mapAppendPointPlane(aObj, point.Coord, polyNum);

					polyNum++;
				}
				MapAccess.mapCommitObject(aObj);
				return MapAccess.mapObjectKey(aObj);
			}
			finally
			{
				MapAccess.mapFreeObject(aObj);
			}				
		}

		public static bool SearchLineDirection(int hMap, ref DOUBLEPOINT point)
		{
			bool b = false;

			// The temporary object receives the first area object of the ZEMKADUCH layer found at
			// the point, and its first two points are then compared with the point. hMap is passed
			// as the site as well when the select context is built.
			int tmpObj = MapAccess.mapCreateObject(hMap, 1, KIND.IDDOUBLE2, 0);
			int hSelectContext = CreateSiteSelectContext(hMap, hMap, OBJLOCAL.SQUARE, "ZEMKADUCH");

			try
			{
				DFrame frame = new DFrame(point);
				int curObj = MapAccess.mapWhatObjectBySelect(hMap, tmpObj, ref frame, hSelectContext, SEEKTYPE.FIRST, PPLACE.PLANE);

				if (curObj != 0)
				{
					DOUBLEPOINT p1 = MapAccess.mapPointPlane(tmpObj, 1, 0);
					DOUBLEPOINT p2 = MapAccess.mapPointPlane(tmpObj, 2, 0);

					// If the point equals point 1 of sub-object 0, it is replaced by point 2, and
					// the reverse; true means the point was swapped, and otherwise it stays
					// unchanged with false. Equality goes through DOUBLEPOINT.Equals with no
					// rounding here.
					if (point.Equals(p1))
					{
						point = p2;
						b = true;
						// Returning inside try still runs finally, so both handles are released on
						// every path.
						return b;
					}
					else if (point.Equals(p2))
					{
						point = p1;
						b = true;
					}
				}
			}
			finally
			{
				MapAccess.mapDeleteSelectContext(hSelectContext);
				MapAccess.mapFreeObject(tmpObj);
			}

			return b;
		}

		/// <summary>
		/// Получение рамки слоя по текущим настройкам выбора
		/// </summary>
		/// <param name="hMap">Указатель на карту</param>
		/// <param name="hSite">Указатель на слой</param>
		public static DFrame mapSiteDimensions(int hMap, int hSite)
		{
			// When nothing is selected, the loop never runs and the default DFrame is returned.
			DFrame frame = new DFrame();

			int hLocalMapSelectContext = MapAccess.mapCreateSiteSelectContext(hMap, hSite);
			int aObj = MapAccess.mapCreateSiteObject(hMap, hSite, KIND.IDDOUBLE2, 0);

			try 
			{
				// The first object's frame is copied whole, and each later one widens it to the
				// minimum X1, Y1 and maximum X2, Y2. Example: frames (0,0)-(10,10) and
				// (5,-2)-(20,8) give (0,-2)-(20,10).
				for (SEEKTYPE seekType = SEEKTYPE.FIRST; MapAccess.mapSeekSiteSelectObject(hMap, hSite, aObj, hLocalMapSelectContext, seekType) > 0; seekType = SEEKTYPE.NEXT) 
				{
					DFrame fr = new DFrame();
					MapAccess.mapObjectFrame(aObj, ref fr);
					if (seekType == SEEKTYPE.FIRST)
					{
						frame.X1 = fr.X1;
						frame.X2 = fr.X2;
						frame.Y1 = fr.Y1;
						frame.Y2 = fr.Y2;
					}
					else
					{
						if (fr.X1 < frame.X1)
							frame.X1 = fr.X1;
						if (fr.X2 > frame.X2)
							frame.X2 = fr.X2;
						if (fr.Y1 < frame.Y1)
							frame.Y1 = fr.Y1;
						if (fr.Y2 > frame.Y2)
							frame.Y2 = fr.Y2;
					}									
				}
			}
			finally
			{
				MapAccess.mapFreeObject(aObj);
				MapAccess.mapDeleteSelectContext(hLocalMapSelectContext);
			}
			return frame;
		}

		public static float mapSetScale(int hMap, float scale)
		{
			// Returns the view scale from before the change. A requested scale of 5 or less
			// becomes 3 when the map scale is 500 and 5 otherwise, and w and h are reset to 0. A
			// larger scale is applied with whatever w and h the last call left. Example: 2 on a
			// map of scale 500 gives 3, and on a map of scale 2000 gives 5.
			float mapScale = MapAccess.mapGetViewScale(hMap);

			if (scale <= 5f)
			{
				scale = (MapAccess.mapGetMapScale(hMap) == 500) ? 3f : 5f;
				MPLF.w = 0;
				MPLF.h = 0;
			}
			
			MapAccess.mapSetViewScale(hMap, ref MPLF.w, ref MPLF.h, scale);
			return mapScale;
		}

		public static DFrame framePoint(int aObj, int j, int i)
		{
			// Builds a zero-size frame at point j of sub-object i. Each coordinate is rounded to
			// two decimals and then cut to a whole number by the cast, so 1234.567 becomes 1234
			// and 1234.996 becomes 1235. Assigning x inside the initializer lets X1 and Y1 reuse
			// the values just set for X2 and Y2.
			double x;
			DFrame frame = new DFrame()
			{
				X2 = (x = (int)Math.Round(MapAccess.mapXPlane(aObj, j, i), 2)),
				X1 = x,
				Y2 = (x = (int)Math.Round(MapAccess.mapYPlane(aObj, j, i), 2)),
				Y1 = x
			};

			return frame;
		}

		public static DFrame frameLine(int aObj, int j, int i)
		{
			// Builds a zero-size frame at the midpoint of segment j to j+1 of sub-object i, cut to
			// whole numbers. Example: x values 10.4 and 13.9 give 24.3 / 2 = 12.15, so 12. Point
			// j+1 must exist, because there is no wrap to the first point.
			double x;
			DFrame frame = new DFrame()
			{
				X2 = (x = (int)((Math.Round(MapAccess.mapXPlane(aObj, j, i), 2) + Math.Round(MapAccess.mapXPlane(aObj, (j + 1), i), 2)) / 2f)),
				X1 = x,
				Y2 = (x = (int)((Math.Round(MapAccess.mapYPlane(aObj, j, i), 2) + Math.Round(MapAccess.mapYPlane(aObj, (j + 1), i), 2)) / 2)),
				Y1 = x
			};

			return frame;
		}

		public static bool IsLine(int aObj1, int j, int i, int aObj2, int m, int l)
		{
			// Returns true when segment j to j+1 of sub-object i in the first object and segment m
			// to m+1 of sub-object l in the second share both ends, in the same or opposite
			// direction. Coordinates are compared exactly after rounding to two decimals, so 1.004
			// and 0.996 match (both 1.00) while 1.004 and 1.007 do not (1.00 against 1.01).
			double x11 = Math.Round(MapAccess.mapXPlane(aObj1, j, i), 2);
			double y11 = Math.Round(MapAccess.mapYPlane(aObj1, j, i), 2);
			double x12 = Math.Round(MapAccess.mapXPlane(aObj1, (j + 1), i), 2);
			double y12 = Math.Round(MapAccess.mapYPlane(aObj1, (j + 1), i), 2);

			double x21 = Math.Round(MapAccess.mapXPlane(aObj2, m, l), 2);
			double y21 = Math.Round(MapAccess.mapYPlane(aObj2, m, l), 2);
			double x22 = Math.Round(MapAccess.mapXPlane(aObj2, (m + 1), l), 2);
			double y22 = Math.Round(MapAccess.mapYPlane(aObj2, (m + 1), l), 2);
			if ((x11 == x21 && y11 == y21 && x12 == x22 && y12 == y22) || (x11 == x22 && y11 == y22 && x12 == x21 && y12 == y21))
				return true;
			else
				return false;
		}

		public static int CreateMapSelectContext(int hMap, OBJLOCAL local, string keyName)
		{
			// Localities and layers are first set to 0 as a whole (ALL and -1). Then they are set
			// to 1 only for the requested locality and for the layer segment found by keyName in
			// the map's resource. The caller deletes the returned context with
			// mapDeleteSelectContext, as SearchLineDirection does.
			int hSelectContext = MapAccess.mapCreateMapSelectContext(hMap);
			MapAccess.mapSelectLocal(hSelectContext, OBJLOCAL.ALL, 0);
			MapAccess.mapSelectLocal(hSelectContext, local, 1);
			MapAccess.mapSelectLayer(hSelectContext, -1, 0);
			int segment = MapAccess.mapGetRscSegmentByKey(MapAccess.mapGetRscIdent(hMap, hMap), keyName);
			MapAccess.mapSelectLayer(hSelectContext, segment, 1);

			return hSelectContext;
		}

		public static int CreateSiteSelectContext(int hMap, int hSite, OBJLOCAL local, string keyName)
		{
			int hSelectContext = MapAccess.mapCreateSiteSelectContext(hMap, hSite);
			MapAccess.mapSelectLocal(hSelectContext, OBJLOCAL.ALL, 0);
			MapAccess.mapSelectLocal(hSelectContext, local, 1);
			MapAccess.mapSelectLayer(hSelectContext, -1, 0);
			int segment = MapAccess.mapGetRscSegmentByKey(MapAccess.mapGetRscIdent(hMap, hSite), keyName);
			MapAccess.mapSelectLayer(hSelectContext, segment, 1);

			return hSelectContext;
		}

		public static bool MapSaveFile(string tempPath, string fileName, int id)
		{
			// An id of 0, no row, or a DBNull sit column gives false without writing anything.
			// Files are named tempPath plus fileName plus .sit, .sda, .shd and .sse by plain
			// concatenation, so tempPath must already end with a separator. The && chain stops at
			// the first failed save and leaves files already written on disk.
			if (id != 0)
			{
				object[] obj = MSF.SelectColums("select sit, sda, shd, sse from tmap where id = :0", id);
				if (obj != null && obj[0] != DBNull.Value)
				{
					if (MSF.SaveFile(tempPath + fileName + ".sit", MSF.ConvertToBytes(obj[0])) &&
						MSF.SaveFile(tempPath + fileName + ".sda", MSF.ConvertToBytes(obj[1])) &&
						MSF.SaveFile(tempPath + fileName + ".shd", MSF.ConvertToBytes(obj[2])) &&
						MSF.SaveFile(tempPath + fileName + ".sse", MSF.ConvertToBytes(obj[3])))
						return true;
				}
			}
			return false;
		}

		public static void MapDeleteFile(string tempPath, string type)
		{
			// Removes the four files MapSaveFile writes for the same base name, skipping any that
			// are missing.
			if (File.Exists(tempPath + type + ".sda"))
				File.Delete(tempPath + type + ".sda");

			if (File.Exists(tempPath + type + ".shd"))
				File.Delete(tempPath + type + ".shd");

			if (File.Exists(tempPath + type + ".sit"))
				File.Delete(tempPath + type + ".sit");

			if (File.Exists(tempPath + type + ".sse"))
				File.Delete(tempPath + type + ".sse");
		}

		public static object[] CloseSiteForMap(int hMap)
		{
			try
			{
				// Each row holds a site's file name, view flag and edit flag, with sites addressed
				// by 1-based number through mapGetSiteIdent. null is returned when there are no
				// sites or when anything throws. An exception while closing leaves the sites
				// already closed shut, and their rows are lost.
				List<object> obj = new List<object>();
				for (int i = 0; i < MapAccess.mapGetSiteCount(hMap); i++)
				{
					object[] row = new object[3];
					row[0] = MapAccess.netGetSiteFileName(hMap, MapAccess.mapGetSiteIdent(hMap, i + 1));
					row[1] = MapAccess.mapGetSiteViewFlag(hMap, MapAccess.mapGetSiteIdent(hMap, i + 1));
					row[2] = MapAccess.mapGetSiteEditFlag(hMap, MapAccess.mapGetSiteIdent(hMap, i + 1));
					obj.Add(row);
				}
				// Closed from the last, because closing a site numbers the ones after it anew.
				for (int i = obj.Count - 1; i >= 0; i--)
					MapAccess.mapCloseSiteForMap(hMap, MapAccess.mapGetSiteIdent(hMap, i + 1));

				if (obj.Count > 0)
					return obj.ToArray();
				else
					return null;
			}
			catch (Exception e)
			{
				MSF.WriteError("CloseSiteForMap", e, false);
				return null;
			}
		}

		public static void OpenSiteForMap(int hMap, object[] maps)
		{
			// Reopens sites in the recorded order and restores both flags on each new handle. The
			// (int) casts unbox, so rows must be shaped as CloseSiteForMap builds them. A null
			// array does nothing.
			if (maps != null)
			{
				foreach (object[] obj in maps)
				{
					int hSite = MapAccess.mapOpenSiteForMap(hMap, (string)obj[0], 0);
					MapAccess.mapSetSiteViewFlag(hMap, hSite, (int)obj[1]);
					MapAccess.mapSetSiteEditFlag(hMap, hSite, (int)obj[2]);
				}
			}
		}

		public static bool CopyObject(int hMap, int hSiteIn, int hSiteOut, int hobjIn)
		{
			// When hSiteOut equals hMap, the copy is made on the map itself; otherwise it goes
			// into that site, and in both cases it takes the source's kind. It receives the
			// source's points sub-object by sub-object, then its excode and locality, and is
			// committed. false means the new object could not be created. mapFreeObject runs in
			// every case, even with a handle of 0.
			int hObjOut = 0;
			if (hMap == hSiteOut)					
				hObjOut = MapAccess.mapCreateObject(hMap, 1, MapAccess.mapGetObjectKind(hobjIn), 0);								
			else
				hObjOut = MapAccess.mapCreateSiteObject(hMap, hSiteOut, MapAccess.mapGetObjectKind(hobjIn), 0);
													
			try
			{
				if (hObjOut != 0)
				{
					for (int j = 0; j < MapAccess.mapPolyCount(hobjIn); j++)
					{
						if (j > 0)
							MapAccess.mapCreateSubject(hObjOut);

						for (int i = 1; i <= MapAccess.mapPointCount(hobjIn, j); i++)
						{
							MapAccess.mapAppendPointPlane(hObjOut, MapAccess.mapXPlane(hobjIn, i, j), MapAccess.mapYPlane(hobjIn, i, j), j);
						}
					}

					MapAccess.mapRegisterObject(hObjOut, MapAccess.mapObjectExcode(hobjIn), MapAccess.mapObjectLocal(hobjIn));
					MapAccess.mapCommitObject(hObjOut);
					return true;
				}
			}
			finally
			{
				MapAccess.mapFreeObject(hObjOut);
			}

			return false;
		}

		#endregion
	}
}
