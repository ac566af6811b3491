/*
 * Holds the NoPrint and NoShow flags, which default to false and raise INotifyPropertyChanged only
 * on real changes. Equality needs the same runtime type and matching flags, and Clone returns a
 * copy of the flags with no subscribers.
 */
using System.ComponentModel;

namespace CustomersCanvas.Core.ProductModel.Items
{
	public class VisualizationPermissions: INotifyPropertyChanged
	{
		private bool _noPrint;
		private bool _noShow;

		public bool NoPrint
		{
			get { return _noPrint; }
			set
			{
				// Returning early on an unchanged value keeps notifications to real changes, as
				// NoShow's setter also does.
				if (_noPrint == value)
				{
					return;
				}
				_noPrint = value;
				OnPropertyChanged("NoPrint");
			}
		}

		public bool NoShow
		{
			get { return _noShow; }
			set
			{
				if (_noShow == value)
				{
					return;
				}
				_noShow = value;
				OnPropertyChanged("NoShow");
			}
		}

		/// <summary>
		/// The default is false, so both flags start cleared. The chained setters find the values
		/// unchanged and raise nothing.
		/// </summary>
		public VisualizationPermissions() : this(false)
		{
		}

		public VisualizationPermissions(bool defaultValue)
		{
			NoPrint = defaultValue;
			NoShow = defaultValue;
		}

		protected bool Equals(VisualizationPermissions other)
		{
			return NoPrint.Equals(other.NoPrint) && NoShow.Equals(other.NoShow);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// The exact type match means a subclass instance never equals a base
			// VisualizationPermissions.
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((VisualizationPermissions)obj);
		}

		/// <summary>
		/// The clone starts with no PropertyChanged subscribers of its own.
		/// </summary>
		public VisualizationPermissions Clone()
		{
			// Both fields are bools, so the copied flags are independent of the original's.
			var clone = (VisualizationPermissions)MemberwiseClone();
			clone.PropertyChanged = null;
			return clone;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
