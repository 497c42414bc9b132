using System;
using System.Windows;
using System.Windows.Input;

// ReSharper disable once CheckNamespace

namespace LanvoRo.Support
{
	/// <summary>
	/// ICommand for WPF bindings, either a parameterless action or a parameter action with an
	/// optional guard.
	/// </summary>
	public class RelayCommand : ICommand
	{
		private readonly Action _act;
		/// <summary>
		/// Initializes a new instance of the RelayCommand class.
		/// </summary>
		/// <param name="act">The action.</param>
		public RelayCommand(Action act)
		{
			_act = act;
		}
		/// <summary>
		/// Closes the Window passed as the command parameter and does nothing for any other
		/// parameter.
		/// </summary>
		public class CloseCommand : ICommand
		{
			public bool CanExecute(object parameter)
			{
				return true;
			}
			public event EventHandler CanExecuteChanged
			{
				add
				{
					// Hooking RequerySuggested lets WPF re-query CanExecute on input changes
					// without explicit raises.
					CommandManager.RequerySuggested += value;
				}

				remove
				{
					CommandManager.RequerySuggested -= value;
				}
			}

			public void Execute(object parameter)
			{
				Window window = parameter as Window;
				if (window == null)
				{
					return;
				}

				window.Close();
			}
		}

		/// <summary>
		/// Initializes a new instance of the RelayCommand class.
		/// </summary>
		/// <param name="execute">The execute.</param>
		/// <param name="canExecute">The can execute.</param>
		/// <exception cref="ArgumentNullException">if there is no 'execute' arg</exception>
		public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
		{
			this.m_execute = execute ?? throw new ArgumentNullException("Execute");
			this.m_canExecute = canExecute;
		}
		/// <summary>
		/// Determines whether this instance can execute the specified execute parameter.
		/// </summary>
		/// <param name="parameter">The can execute parameter.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can execute the specified can execute parameter; otherwise, <c>false</c>.
		/// </returns>
		public bool CanExecute(object parameter = null)
		{
			// A null parameter always enables the command, even when a guard predicate is set.
			return parameter == null || this.m_canExecute == null || this.m_canExecute(parameter);
		}
		/// <summary>
		/// Occurs when changes occur that affect whether the command should execute.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add
			{
				CommandManager.RequerySuggested += value;
			}

			remove
			{
				CommandManager.RequerySuggested -= value;
			}
		}
		/// <summary>
		/// Executes the specified execute parameter.
		/// </summary>
		/// <param name="parameter">The execute parameter.</param>
		public void Execute(object parameter = null)
		{
			// When both are set, the parameterless action takes precedence over the parameter
			// action.
			if (this._act != null)
			{
				_act();
			}
			else
			{
				this.m_execute(parameter);
			}
		}
		/// <summary>
		/// Defines the method that determines whether the command can execute in its current state.
		/// </summary>
		private readonly Predicate<object> m_canExecute;
		/// <summary>
		/// Defines the method to be called when the command is invoked.
		/// </summary>
		private readonly Action<object> m_execute;
	}
}
