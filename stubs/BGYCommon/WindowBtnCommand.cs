// Replaces the maker's BGYCommon library (its source is not available); written from its callers in EllaNia.
// WindowBtnCommand: the command behind a window's buttons; it hands an int parameter to DoAction.
using System;
using System.Windows.Input;

namespace BGYCommon
{
	public class WindowBtnCommand : ICommand
	{
		/// <summary>The work to do; it receives the command parameter.</summary>
		public Action<int> DoAction { get; set; }

		// The command can always run, so CanExecute never changes.
		public event EventHandler CanExecuteChanged
		{
			add { }
			remove { }
		}

		public bool CanExecute(object parameter)
		{
			return true;
		}

		/// <summary>Calls DoAction with the parameter when it is an int, otherwise with 0.</summary>
		public void Execute(object parameter)
		{
			var value = parameter is int number ? number : 0;
			DoAction?.Invoke(value);
		}
	}
}
