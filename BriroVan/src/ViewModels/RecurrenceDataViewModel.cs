/*
 * Holds the editable state of a booking's recurrence rule and turns it into a readable summary and
 * a RecurrenceData model. Each dropdown is an ObservableCollection of KeyValueItem paired with a
 * backing field. Fill rebuilds a list, writes the chosen item straight into that field by ref, and
 * then raises the change itself. Choosing "d" in Month or YearMode swaps the dependent list
 * between day numbers and weekdays, so each mode must be set before its dependent value. Every
 * setter that affects the summary calls OnTextChanged so that bound views refresh Text and
 * RepeatText.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using DorvaLinCommon.Models;
using DorvaLinCommon;

namespace BriroVan.ViewModels
{
	public class RecurrenceDataViewModel : BaseModel
	{
		/// <summary>
		/// Backing field for IsRecursive; when it is false, Text shrinks to the bare label and
		/// RecurrenceData returns null.
		/// </summary>
		bool isrecursive;
		public bool IsRecursive
		{
			get => isrecursive;
			set
			{
				SetProperty(ref isrecursive, value);
				// Text depends on IsRecursive but is computed, so its change has to be raised by
				// hand here.
				OnPropertyChanged("Text");
			}
		}

		public ObservableCollection<KeyValueItem> RepeatValues { get; set; } = new ObservableCollection<KeyValueItem>();
		public ObservableCollection<KeyValueItem> EndsValues { get; set; } = new ObservableCollection<KeyValueItem>();
		public ObservableCollection<KeyValueItem> MonthValues { get; set; } = new ObservableCollection<KeyValueItem>();
		public ObservableCollection<KeyValueItem> MonthValues2 { get; set; } = new ObservableCollection<KeyValueItem>();
		public ObservableCollection<KeyValueItem> YearValues { get; set; } = new ObservableCollection<KeyValueItem>();
		public ObservableCollection<KeyValueItem> YearValues2 { get; set; } = new ObservableCollection<KeyValueItem>();
		public ObservableCollection<KeyValueItem> YearValues3 { get; set; } = new ObservableCollection<KeyValueItem>();

		/// <summary>
		/// Dropdown option: Key is what gets stored in RecurrenceData and Value is the label shown.
		/// Equals and GetHashCode use Key alone, so two separate instances with the same key are
		/// equal through Equals, while == and != still compare references.
		/// </summary>
		public class KeyValueItem
		{
			public override bool Equals(object obj)
			{
				return obj is KeyValueItem item ? item.Key == Key : false;
			}
			public override int GetHashCode()
			{
				return Key.GetHashCode();
			}

			public bool Is(string key)
			{
				return key == Key;
			}

			public bool IsNot(string key)
			{
				return key != Key;
			}

			public KeyValueItem(string key, string value)
			{
				Key = key;
				Value = value;
			}
			public string Key { get; set; }
			public string Value { get; set; }
			/// <summary>
			/// Returns a new blank instance on each read; the property getters fall back to it, so
			/// callers can use Is or Key without null checks.
			/// </summary>
			public static KeyValueItem Empty => new KeyValueItem("", "");
		}

		DateTime endson = DateTime.Today;
		public DateTime EndsOn
		{
			get => endson;
			set
			{
				SetProperty(ref endson, value);
				OnTextChanged();
			}
		}

		/// <summary>
		/// Backing fields for the seven selections, written by the property setters and, through
		/// ref, by Fill.
		/// </summary>
		KeyValueItem repeat, ends, month, month2, year, year2, year3;
		public RecurrenceDataViewModel(Models.BookingItem Item = null)
		{
			// Order matters: Month and YearMode are filled before MonthValues2 and YearValues2
			// because those calls read the mode just chosen. With no item, every selection falls
			// to its first entry, e.g. Repeat "day" and Ends "after".
			Fill(RepeatValues, 'R', ref repeat, "Repeat", Item?.Recurrence?.Repeat);
			Fill(EndsValues, 'E', ref ends, "Ends", Item?.Recurrence?.Ends);
			Fill(MonthValues, 'P', ref month, "Month", Item?.Recurrence?.Month);
			Fill(MonthValues2, Month.Is("d") ? 'D' : 'W', ref month2, "Month2", Item?.Recurrence?.Month2);
			Fill(YearValues, 'P', ref year, "YearMode", Item?.Recurrence?.YearMode);
			Fill(YearValues2, YearMode.Is("d") ? 'D' : 'W', ref year2, "YearDay", Item?.Recurrence?.YearDay);
			Fill(YearValues3, 'M', ref year3, "YearMonth", Item?.Recurrence?.YearMonth);
			// The scalar values are copied only when the item carries a recurrence; otherwise the
			// defaults stay: RepeatEvery 1, EndsAfter 1, EndsOn today and WeekDays 0.
			IsRecursive = Item?.Recurrence != null;
			if (IsRecursive)
			{
				WeekDays = Item.Recurrence.WeekDays;
				RepeatEvery = Item.Recurrence.RepeatEvery;
				EndsAfter = Item.Recurrence.EndsAfter;
				EndsOn = Item.Recurrence.EndsOn;
			}
		}
		/// <summary>
		/// Changing the frequency flips which sections show, so every flag derived from Repeat is
		/// raised again.
		/// </summary>
		public KeyValueItem Repeat
		{
			get => repeat ?? KeyValueItem.Empty;
			set
			{
				repeat = value;
				OnPropertyChanged(nameof(Repeat));
				OnPropertyChanged(nameof(ShowEvery));
				OnPropertyChanged(nameof(IsWeek));
				OnPropertyChanged(nameof(IsMonth));
				OnPropertyChanged(nameof(IsYear));
				OnTextChanged();
			}
		}

		public KeyValueItem Ends
		{
			get => ends ?? KeyValueItem.Empty;
			set
			{
				ends = value;
				OnPropertyChanged(nameof(Ends));
				OnPropertyChanged(nameof(isEndsAfter));
				OnPropertyChanged(nameof(isEndsOn));
				OnPropertyChanged(nameof(EndsAfter));
				OnPropertyChanged(nameof(EndsOn));
				OnTextChanged();
			}
		}

		public KeyValueItem Month
		{
			get => month ?? KeyValueItem.Empty;
			set
			{
				// The != is a reference comparison, so reselecting the same instance does nothing,
				// while a distinct instance with the same key still runs. Null is ignored and
				// keeps the current selection.
				if (value != month && value != null)
				{
					var old = month;
					month = value;
					OnPropertyChanged(nameof(Month));
					// The dependent list changes only when switching into or out of "d". Moving
					// from "1" to "2" keeps the weekday list, while "2" to "d" rebuilds it as 1 to
					// 31 and resets Month2 to "1", since no key is passed.
					if (old?.Is("d") == true || value.Is("d"))
					{
						Fill(MonthValues2, Month.Is("d") ? 'D' : 'W', ref month2, nameof(Month2));
					}
					OnTextChanged();
				}
			}
		}

		public KeyValueItem Month2
		{
			get => month2 ?? KeyValueItem.Empty;
			set
			{
				// Unlike Month there is no equality check, so any non-null value re-raises Month2
				// and the text.
				if (value != null)
				{
					month2 = value;
					OnPropertyChanged(nameof(Month2));
					OnTextChanged();
				}
			}
		}

		public KeyValueItem YearMode
		{
			get => year ?? KeyValueItem.Empty;
			set
			{
				if (value != year && value != null)
				{
					var old = year;
					year = value;
					OnPropertyChanged(nameof(YearMode));
					// Same rule as Month: YearValues2 is rebuilt only when entering or leaving
					// "d", and YearDay then resets to its first entry.
					if (old?.Is("d") == true || value.Is("d"))
					{
						Fill(YearValues2, YearMode.Is("d") ? 'D' : 'W', ref year2, nameof(YearDay));
					}
					OnTextChanged();
				}
			}
		}

		public KeyValueItem YearDay
		{
			get => year2 ?? KeyValueItem.Empty;
			set
			{
				if (value != null)
				{
					year2 = value;
					OnPropertyChanged(nameof(YearDay));
					OnTextChanged();
				}
			}
		}

		public KeyValueItem YearMonth
		{
			get => year3 ?? KeyValueItem.Empty;
			set
			{
				// Unlike the other selection setters this one stores null; the getter then reports
				// Empty.
				year3 = value;
				OnPropertyChanged(nameof(YearMonth));
				OnTextChanged();
			}
		}

		/// <summary>
		/// Rebuilds the list for a kind: 'W' weekdays, 'D' days 1 to 31, 'P' the "d" and ordinal
		/// modes, 'E' end modes, 'R' frequencies, 'M' months. The selection becomes the entry whose
		/// Key equals SelectedKey, or the first entry when that key is null or absent; a stored
		/// Month2 of "40" falls back to "1". Every kind passed by this class adds items; any other
		/// char would leave the list empty, and list[0] would throw.
		/// </summary>
		private void Fill(ObservableCollection<KeyValueItem> list, char what, ref KeyValueItem item, string propertychangedname, string SelectedKey = null)
		{
			list.Clear();
			switch (what)
			{
				case 'W':
					list.Add(new KeyValueItem("MO", "lunedì"));
					list.Add(new KeyValueItem("TU", "martedì"));
					list.Add(new KeyValueItem("WE", "mercoledì"));
					list.Add(new KeyValueItem("TH", "giovedì"));
					list.Add(new KeyValueItem("FR", "venerdì"));
					list.Add(new KeyValueItem("SA", "sabato"));
					list.Add(new KeyValueItem("SU", "domenica"));
					break;
				case 'D':
					for (int i = 1; i <= 31; i++)
						list.Add(new KeyValueItem($"{i}", $"{i}"));
					break;
				case 'P':
					list.Add(new KeyValueItem("d", "Il giorno"));
					list.Add(new KeyValueItem("1", "Il primo"));
					list.Add(new KeyValueItem("2", "Il secondo"));
					list.Add(new KeyValueItem("3", "Il terzo"));
					list.Add(new KeyValueItem("4", "Il quarto"));
					break;
				case 'E':
					list.Add(new KeyValueItem("after", "Dopo"));
					list.Add(new KeyValueItem("ondate", "Il giorno"));
					break;
				case 'R':
					list.Add(new KeyValueItem("day", "Giornaliera"));
					list.Add(new KeyValueItem("week", "Settimanale"));
					list.Add(new KeyValueItem("month", "Mensile"));
					list.Add(new KeyValueItem("year", "Annuale"));
					break;
				case 'M':
					list.Add(new KeyValueItem("1", "Gennaio"));
					list.Add(new KeyValueItem("2", "Febbraio"));
					list.Add(new KeyValueItem("3", "Marzo"));
					list.Add(new KeyValueItem("4", "Aprile"));
					list.Add(new KeyValueItem("5", "Maggio"));
					list.Add(new KeyValueItem("6", "Giugno"));
					list.Add(new KeyValueItem("7", "Luglio"));
					list.Add(new KeyValueItem("8", "Agosto"));
					list.Add(new KeyValueItem("9", "Settembre"));
					list.Add(new KeyValueItem("10", "Ottobre"));
					list.Add(new KeyValueItem("11", "Novembre"));
					list.Add(new KeyValueItem("12", "Dicembre"));
					break;
			}
			item = SelectedKey != null ? list.FirstOrDefault(x => x.Key == SelectedKey) ?? list[0] : list[0];
			// The field was set by ref, bypassing its property setter, so the change is raised
			// here under the given name.
			OnPropertyChanged(propertychangedname);
		}


		/// <summary>
		/// Visibility flags: an empty Repeat makes ShowEvery true and the other three false.
		/// </summary>
		public bool ShowEvery => Repeat.IsNot("year");
		public bool IsWeek => Repeat.Is("week");
		public bool IsMonth => Repeat.Is("month");
		public bool IsYear => Repeat.Is("year");
		/// <summary>
		/// Bit mask of the chosen weekdays: Monday 1, Tuesday 2, Wednesday 4 and so on up to Sunday
		/// 64, as used by the IsWeek properties below.
		/// </summary>
		public byte WeekDays { get; set; }

		public bool IsWeekMon
		{
			get => GetWeek(1);
			set => SetWeek(1, value);
		}
		public bool IsWeekTue
		{
			get => GetWeek(2);
			set => SetWeek(2, value);
		}
		public bool IsWeekWed
		{
			get => GetWeek(4);
			set => SetWeek(4, value);
		}
		public bool IsWeekThu
		{
			get => GetWeek(8);
			set => SetWeek(8, value);
		}
		public bool IsWeekFri
		{
			get => GetWeek(16);
			set => SetWeek(16, value);
		}
		public bool IsWeekSat
		{
			get => GetWeek(32);
			set => SetWeek(32, value);
		}
		public bool IsWeekSun
		{
			get => GetWeek(64);
			set => SetWeek(64, value);
		}
		public void SetWeek(int w, bool v)
		{
			// Sets or clears one bit, using 255 - w as the mask without that bit. Example:
			// WeekDays 5 (Monday and Wednesday), w 4 and v false give 5 & 251 = 1. Only the text
			// notifications are raised, not the IsWeek property itself.
			WeekDays = (byte)(v ? WeekDays | w : WeekDays & (255 - w));
			OnTextChanged();
		}
		public bool GetWeek(int w)
		{
			return (WeekDays & w) > 0;
		}

		int repeatevery = 1;
		public int RepeatEvery
		{
			get => repeatevery;
			set
			{
				SetProperty(ref repeatevery, value);
				OnTextChanged();
			}
		}

		/// <summary>
		/// Picks the unit noun and its singular or plural ending from RepeatEvery, so "week" gives
		/// "settimana" for 1 and "settimane" for 2. Anything other than day, week or month, an
		/// empty Repeat included, uses the year noun.
		/// </summary>
		public string RepeatText => Repeat.Is("day") ? "giorn" + (RepeatEvery == 1 ? "o" : "i") :
			Repeat.Is("week") ? "settiman" + (RepeatEvery == 1 ? "a" : "e") :
			Repeat.Is("month") ? "mes" + (RepeatEvery == 1 ? "e" : "i") : "ann" + (RepeatEvery == 1 ? "o" : "i");

		public bool isEndsOn => Ends.Is("ondate");
		public bool isEndsAfter => Ends.Is("after");
		int endsafter = 1;
		public int EndsAfter
		{
			get => endsafter;
			set
			{
				SetProperty(ref endsafter, value);
				OnTextChanged();
			}
		}

		/// <summary>
		/// Example: RepeatEvery 2, Repeat "week", WeekDays 5, Ends "after" and EndsAfter 3 give
		/// "Ricorrenza: Ogni 2 settimane, Lun Mer ; termina dopo 3 occorrenze ". When Ends is not
		/// "after", the EndsOn date is printed as dd/MM/yyyy.
		/// </summary>
		public string Text => "Ricorrenza" + (IsRecursive ? $": Ogni {(RepeatEvery == 1 ? "" : $"{RepeatEvery} ")}{RepeatText}{textinfo()}; termina {(isEndsAfter ? $"dopo {EndsAfter} occorrenz{(EndsAfter == 1 ? "a" : "e")}" : $"il {EndsOn:dd/MM/yyyy}")} " : "");

		/// <summary>
		/// Adds the detail for the frequency: weekday abbreviations, the month mode and day, or the
		/// year mode, day and month labels. Daily recurrences add nothing.
		/// </summary>
		private string textinfo()
		{
			if (IsWeek)
				return ", " + (IsWeekMon ? "Lun " : "") + (IsWeekTue ? "Mar " : "") + (IsWeekWed ? "Mer " : "") + (IsWeekThu ? "Gio " : "") + (IsWeekFri ? "Ven " : "") + (IsWeekSat ? "Sab " : "") + (IsWeekSun ? "Dom " : "");
			if (IsMonth)
				return $", {Month.Value} {Month2.Value}";
			if (IsYear)
				return $", {YearMode.Value} {YearDay.Value} di {YearMonth.Value}";
			return "";
		}
		private void OnTextChanged()
		{
			OnPropertyChanged(nameof(RepeatText));
			OnPropertyChanged(nameof(Text));
		}
		public Models.RecurrenceData RecurrenceData
		{
			get
			{
				// Converts the selections back to their keys. A new model is built on each read,
				// and null means no recurrence.
				return IsRecursive ? new Models.RecurrenceData()
				{
					Repeat = Repeat.Key,
					Ends = Ends.Key,
					EndsAfter = EndsAfter,
					EndsOn = EndsOn,
					Month = Month.Key,
					Month2 = Month2.Key,
					RepeatEvery = RepeatEvery,
					WeekDays = WeekDays,
					YearMode = YearMode.Key,
					YearDay = YearDay.Key,
					YearMonth = YearMonth.Key
				} : null;
			}
		}
	}
}
