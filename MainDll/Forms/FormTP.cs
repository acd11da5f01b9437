// Technical plan form: the loaded MSF.TechPlan, its saving, its contours and parent parcels taken from the map and written back, and its drawings and their pictures.
using System;
using System.Linq;
using AppComHelper;
using MainDll.general;
using MainDll.TP;

namespace MainDll
{
	public class FormTP : FormPlan
	{
		public FormTP() : base("Технический план")
		{
			// The plan is read from MSF once, and every button below works on this one instance.
			ClassTP tp = MSF.TechPlan;
			var p = AddPage("Технический план", tp);
			AddButton(p, "Сохранить", () => { tp.Save(); return false; });
			// Contours are chosen for the first object of the plan; First throws when Objects is
			// empty.
			AddButton(p, "Выбрать контуры на карте", () => { MSF.ACH.SelectContoursOnMap(tp.Objects.First().GUID, System.Guid.Empty, 0); return true; });
			// tp is passed by ref and captured by all the lambdas, so if the helper replaces it,
			// the later buttons work on the new instance.
			AddButton(p, "Родительские участки из выделенных", () => { MSF.ACH.GetSelectParents(ref tp); return false; });
			AddButton(p, "Контуры из выделенных", () =>
			{
				// When no object is selected, the plan's first object is used; a selected
				// sub-property takes its own border, otherwise the object's border is used.
				ClassRealty o = Selected<ClassRealty>() ?? tp.Objects.FirstOrDefault();
				ClassSubProperty sub = Selected<ClassSubProperty>();
				// The contours are appended to the existing border, not put in its place; a null
				// result from the map adds nothing.
				if (o != null)
					(sub?.Border ?? o.Border).Contours.AddRange(MSF.ACH.GetSelectContours(tp.Type, tp.ID, o.GUID, sub?.GUID ?? Guid.Empty) ?? new ClassContour[0]);
				return false;
			});
			AddButton(p, "Записать границу на карту", () =>
			{
				ClassRealty o = Selected<ClassRealty>() ?? tp.Objects.FirstOrDefault();
				ClassSubProperty sub = Selected<ClassSubProperty>();
				// When no sub-property is selected, Guid.Empty is sent as the sub id together with
				// the object's border.
				if (o != null)
					MSF.ACH.SetBorder(tp.Type, tp.ID, o.GUID, sub?.GUID ?? Guid.Empty, sub?.Border ?? o.Border);
				return false;
			});
			AddButton(p, "Удалить из плана", () => { RemoveSelected<ClassRealty, ClassSubProperty>(x => x.GUID, x => x.GUID, x => x.Subs); return false; });
			AddButton(p, "Снять выделение", () => { MSF.ACH.ClearSelected(); return false; });
			AddButton(p, "Карта СГП...", () => LoadSGP(tp.SGP));
			AddButton(p, "Пункты геодезической сети...", () => AddGeodesics(tp.Geodesics));
			p = AddPage("Чертежи", null);
			AddButton(p, "Чертеж", () => MSF.ACH.CreateDraftTP(tp, progress));
			AddButton(p, "Схема расположения", () => MSF.ACH.CreateSchemaTP(tp));
			AddButton(p, "Схема геодезических построений", () => MSF.ACH.CreateGeodesicTP(tp));
			// paperSize and paperOrientation go by ref, so a sheet changed by the helper is kept
			// for the next picture.
			AddButton(p, "Изображение чертежа", () => Pictures(MSF.ACH.CreateDraftPicture(tp.Draft, tp.Frame.Centre, ref paperSize, ref paperOrientation)));
			AddButton(p, "Изображение схемы", () => Pictures(MSF.ACH.CreateSchemaPicture(VP.TechPlan, "schema", ref paperSize, ref paperOrientation)));
			AddButton(p, "Изображение СГП", () => Pictures(MSF.ACH.CreateGeodesicPicture(VP.TechPlan, ref paperSize, ref paperOrientation)));
		}
	}
}
