// Boundary plan form: the loaded MSF.Ground, its saving, its parcels and parts taken from the map and written back, and its drawings and their pictures.
using System;
using System.Windows.Forms;
using AppComHelper;
using MainDll.general;

namespace MainDll.MP
{
	public class FormMegPlan : FormPlan
	{
		public FormMegPlan() : base("Межевой план")
		{
			// The boundary plan is read from MSF once, and every button below works on this one
			// instance.
			ClassGround g = MSF.Ground;
			var p = AddPage("Межевой план", g);
			AddButton(p, "Сохранить", () => { g.Save(); return false; });
			// The map-selection button returns true and the editing buttons return false; the
			// drawing buttons pass on the helper's own result.
			AddButton(p, "Выбрать участки на карте", () => { MSF.ACH.SelectObjectsOnMap(0); return true; });
			AddButton(p, "Участки из выделенных на карте", () => { MSF.ACH.GetSelectObjects(progress); return false; });
			AddButton(p, "Части участка из выделенных", () =>
			{
				ClassParcel parcel = Selected<ClassParcel>();
				// The part list is taken only for a selected parcel; parcel is a local copy of the
				// reference, so if the helper replaces it, only this local changes.
				if (parcel != null)
					MSF.ACH.GetSelectSubObjects(ref parcel);
				return false;
			});
			AddButton(p, "Контуры из выделенных", () =>
			{
				ClassParcel parcel = Selected<ClassParcel>();
				ClassSubParcel sub = Selected<ClassSubParcel>();
				// The object type follows the selection: with a part selected, SubParcel and the
				// part's border are used; otherwise Parcel, the parcel's border and Guid.Empty as
				// the sub id. A null result from the map adds nothing.
				if (parcel != null)
					(sub?.Border ?? parcel.Border).Contours.AddRange(MSF.ACH.GetSelectContours(sub == null ? ObjType.Parcel : ObjType.SubParcel, g.ID, parcel.GUID, sub?.GUID ?? Guid.Empty) ?? new ClassContour[0]);
				return false;
			});
			AddButton(p, "Записать границу на карту", () =>
			{
				ClassParcel parcel = Selected<ClassParcel>();
				ClassSubParcel sub = Selected<ClassSubParcel>();
				// Uses the same type and border choice as the contour button above, so the border
				// written is the one that would have received the contours.
				if (parcel != null)
					MSF.ACH.SetBorder(sub == null ? ObjType.Parcel : ObjType.SubParcel, g.ID, parcel.GUID, sub?.GUID ?? Guid.Empty, sub?.Border ?? parcel.Border);
				return false;
			});
			// Removal keys parcels and parts by GUID and looks for parts in each parcel's
			// SubParcels.
			AddButton(p, "Удалить из плана", () => { RemoveSelected<ClassParcel, ClassSubParcel>(x => x.GUID, x => x.GUID, x => x.SubParcels); return false; });
			AddButton(p, "Снять выделение", () => { MSF.ACH.ClearSelected(); return false; });
			// The box sits on the page among the buttons; its trimmed text is the number that the
			// search button below looks for.
			TextBox number = new TextBox { Width = 150 };
			p.Controls.Add(number);
			AddButton(p, "Найти участок по номеру", () =>
			{
				ClassCadastral cadastral = MSF.ACH.GetCadastarlMultyContour(number.Text.Trim());
				// A null result and one with an Empty border get the same message; only a result
				// with a border is added to Cadastrals.
				if (cadastral == null || cadastral.Border.Empty)
					MessageBox.Show("Участок с таким номером на карте не найден или уже есть в плане", Text);
				else
					g.Cadastrals.Add(cadastral);
				return false;
			});
			AddButton(p, "Карта СГП...", () => LoadSGP(g.SGP));
			AddButton(p, "Пункты геодезической сети...", () => AddGeodesics(g.Geodesics));
			p = AddPage("Чертежи", null);
			AddButton(p, "Чертеж", () => MSF.ACH.CreateDraftMP(g, progress));
			AddButton(p, "Схема расположения", () => MSF.ACH.CreateSchemaMP(g));
			AddButton(p, "Схема геодезических построений", () => MSF.ACH.CreateGeodesicMP(g));
			AddButton(p, "Перераспределение", () => MSF.ACH.CreateRedistribution(g));
			AddButton(p, "СРЗУ на КПТ", () => MSF.ACH.CreateSRZUonKPT(g));
			AddButton(p, "Изображение чертежа", () => Pictures(MSF.ACH.CreateDraftPicture(g.Draft, g.Frame.Centre, ref paperSize, ref paperOrientation)));
			AddButton(p, "Изображение схемы", () => Pictures(MSF.ACH.CreateSchemaPicture(VP.Ground, "schema", ref paperSize, ref paperOrientation)));
			AddButton(p, "Изображение СГП", () => Pictures(MSF.ACH.CreateGeodesicPicture(VP.Ground, ref paperSize, ref paperOrientation)));
			AddButton(p, "Изображение перераспределения", () => Pictures(MSF.ACH.CreateRedistributionPicture(ref paperSize, ref paperOrientation, false)));
			// The SRZU picture reuses the schema picture with the map type "srzuOnKPT" in place of
			// "schema".
			AddButton(p, "Изображение СРЗУ на КПТ", () => Pictures(MSF.ACH.CreateSchemaPicture(VP.Ground, "srzuOnKPT", ref paperSize, ref paperOrientation)));
		}
	}
}
