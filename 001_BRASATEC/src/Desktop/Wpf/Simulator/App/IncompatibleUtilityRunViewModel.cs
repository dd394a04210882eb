/*
 * Describes how a new attribute table differs from the current one, for a window whose only
 * command closes it. Create records the attribute count of each table and builds one row per
 * current attribute, giving that attribute's level count in both tables.
 */
using Prism.Commands;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	using System;
	using System.Windows;

	internal class IncompatibleUtilityRunViewModel : BindableBase
	{
		public int CurrentNumAttributes { get; private set; }
		public int NewNumAttributes { get; private set; }

		/// <summary>
		/// The current count is labelled Expected and the new count Actual. For example, 5 and 4
		/// give "Expected: 5, Actual: 4." after a tab.
		/// </summary>
		public string AttributesMismatchText => string.Format("\tExpected: {0}, Actual: {1}.", CurrentNumAttributes, NewNumAttributes);

		public bool ShowIncorrectNumberAttributes => (CurrentNumAttributes != NewNumAttributes);

		/// <summary>
		/// The level counts start expanded exactly when the two attribute counts match.
		/// </summary>
		public bool LevelCountsExpanded => !ShowIncorrectNumberAttributes;

		public ObservableCollection<IncompatibleAttributesInfo> IncompatibleAttributesInfos { get; set; }

		private IAttributeTable _currentAttInfo;
		private IAttributeTable _newAttInfo;

		public class IncompatibleAttributesInfo
		{
			public string AttName { get; set; }
			public int CurrentNumLevels { get; set; }
			public string NewNumLevels { get; set; }
		}

		private IncompatibleUtilityRunViewModel()
		{
			CloseCommand = new DelegateCommand<Window>(Close);
		}

		public static IncompatibleUtilityRunViewModel Create(IAttributeTable currentattinfo, IAttributeTable newattinfo)
		{
			var res = new IncompatibleUtilityRunViewModel {_currentAttInfo = currentattinfo, _newAttInfo = newattinfo};

			res.CurrentNumAttributes = res._currentAttInfo.Count;
			res.NewNumAttributes = res._newAttInfo.Count;

			res.IncompatibleAttributesInfos = new ObservableCollection<IncompatibleAttributesInfo>();
			for (var i = 0; i < res._currentAttInfo.Count; i++)
			{
				var info = new IncompatibleAttributesInfo
				{
					AttName = res._currentAttInfo[i].Label,
					CurrentNumLevels = res._currentAttInfo[i].Count,
					NewNumLevels = i < res.NewNumAttributes ? res._newAttInfo[i].Count.ToString() : "N/A"
				};
				res.IncompatibleAttributesInfos.Add(info);
			}

			return res;
		}

		public DelegateCommand<Window> CloseCommand { get; private set; }

		private void Close(Window window)
		{
			window.Close();
		}
	}
}
