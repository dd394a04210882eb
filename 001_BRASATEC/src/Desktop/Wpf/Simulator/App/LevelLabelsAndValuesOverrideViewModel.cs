/*
 * Holds the texts and the per-attribute current and proposed values for a window that asks whether
 * to apply new level labels and values. Create copies the given values into an observable
 * collection. The apply and reject commands record the answer in ShouldApply and then close the
 * window.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Prism.Commands;
using Prism.Mvvm;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	internal class LevelLabelsAndValuesOverrideViewModel : BindableBase
	{
		public string TitleText { get; private set; } 
		public string HeaderText { get; private set; }
		public string PromptText { get; private set; }
		public string ExtraNoteText { get; private set; }
		public ObservableCollection<ValuesViewModel> ValuesInfo { get; private set; }

		/// <summary>
		/// Stays false unless the apply command runs, so closing the window any other way reads the
		/// same as rejecting.
		/// </summary>
		public bool ShouldApply { get; set; }

		private LevelLabelsAndValuesOverrideViewModel()
		{
			ApplyNewValuesCommand = new DelegateCommand<Window>(ApplyNewValues);
			RejectNewValuesCommand = new DelegateCommand<Window>(RejectNewValues);
		}

		public static LevelLabelsAndValuesOverrideViewModel Create(string title, string header, string prompt, string extranote, IEnumerable<ValuesViewModel> values)
		{
			var res = new LevelLabelsAndValuesOverrideViewModel
			{
				TitleText = title,
				HeaderText = header,
				PromptText = prompt,
				ExtraNoteText = extranote,

				ValuesInfo = new ObservableCollection<ValuesViewModel>(values)
			};

			return res;
		}

		/// <summary>
		/// Data for one attribute's row. These auto-properties raise no change notifications, so
		/// they must be set before the window binds to them.
		/// </summary>
		internal class ValuesViewModel : BindableBase
		{
			public string AttributeLabel { get; set; }

			public Dictionary<string, Brush> CurrentValues { get; set; }

			public Dictionary<string, Brush> ProposedValues { get; set; }

			public IEnumerable<string> CurrentLabels { get; set; }

			public string CurrentValuesHeaderText { get; set; }
			public string ProposedValuesHeaderText { get; set; }
		}

		public DelegateCommand<Window> ApplyNewValuesCommand { get; private set; }

		private void ApplyNewValues(Window window)
		{
			ShouldApply = true;
			window.Close();
		}

		public DelegateCommand<Window> RejectNewValuesCommand { get; private set; }

		private void RejectNewValues(Window window)
		{
			ShouldApply = false;
			window.Close();
		}
	}
}
