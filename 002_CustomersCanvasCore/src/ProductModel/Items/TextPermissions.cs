/*
 * Holds eight boolean text-editing flags and raises INotifyPropertyChanged only when a flag's
 * value actually changes. The constructors set every flag to one shared value, which is true
 * unless another value is given. Equality compares all eight flags and requires the exact same
 * runtime type. Clone copies the flags into an instance with no subscribers, so changes on the
 * copy notify nobody who listens to the original.
 */
using System.ComponentModel;

namespace CustomersCanvas.Core.ProductModel.Items
{
	public class TextPermissions : INotifyPropertyChanged
	{
		/// <summary>
		/// These backing fields start false, and the constructor then assigns every one of them
		/// through its setter.
		/// </summary>
		private bool _allowChangeText;
		private bool _allowChangeFont;
		private bool _allowChangeFontSize;
		private bool _allowChangeFontColor;
		private bool _allowChangeTextAlignment;
		private bool _allowChangeTextBIU;
		private bool _allowChangeShadow;
		private bool _allowChangeStroke;

		public bool AllowChangeText
		{
			get { return _allowChangeText; }
			set
			{
				// An equal value returns before the assignment, so subscribers hear only real
				// changes: setting AllowChangeText to true when it is already true raises no
				// event. Every other setter in this class follows the same pattern.
				if (_allowChangeText == value)
				{
					return;
				}
				_allowChangeText = value;
				OnPropertyChanged("AllowChangeText");
			}
		}

		public bool AllowChangeFont
		{
			get { return _allowChangeFont; }
			set
			{
				if (_allowChangeFont == value)
				{
					return;
				}
				_allowChangeFont = value;
				OnPropertyChanged("AllowChangeFont");
			}
		}

		public bool AllowChangeFontSize
		{
			get { return _allowChangeFontSize; }
			set
			{
				if (_allowChangeFontSize == value)
				{
					return;
				}
				_allowChangeFontSize = value;
				OnPropertyChanged("AllowChangeFontSize");
			}
		}

		public bool AllowChangeFontColor
		{
			get { return _allowChangeFontColor; }
			set
			{
				if (_allowChangeFontColor == value)
				{
					return;
				}
				_allowChangeFontColor = value;
				OnPropertyChanged("AllowChangeFontColor");
			}
		}

		public bool AllowChangeTextAlignment
		{
			get { return _allowChangeTextAlignment; }
			set
			{
				if (_allowChangeTextAlignment == value)
				{
					return;
				}
				_allowChangeTextAlignment = value;
				OnPropertyChanged("AllowChangeTextAlignment");
			}
		}

		public bool AllowChangeTextBIU
		{
			get { return _allowChangeTextBIU; }
			set
			{
				if (_allowChangeTextBIU == value)
				{
					return;
				}
				_allowChangeTextBIU = value;
				OnPropertyChanged("AllowChangeTextBIU");
			}
		}

		public bool AllowChangeShadow
		{
			get { return _allowChangeShadow; }
			set
			{
				if (_allowChangeShadow == value)
				{
					return;
				}
				_allowChangeShadow = value;
				OnPropertyChanged("AllowChangeShadow");
			}
		}

		public bool AllowChangeStroke
		{
			get { return _allowChangeStroke; }
			set
			{
				if (_allowChangeStroke == value)
				{
					return;
				}
				_allowChangeStroke = value;
				OnPropertyChanged("AllowChangeStroke");
			}
		}

		/// <summary>
		/// The parameterless form passes true, so a new TextPermissions allows all eight kinds of
		/// change.
		/// </summary>
		public TextPermissions() : this(true)
		{
		}

		public TextPermissions(bool defaultValue)
		{
			// Assigning through the setters raises no events here because no handler can be
			// attached yet. With defaultValue false, each setter returns early because its field
			// already holds false.
			AllowChangeText = defaultValue;
			AllowChangeFont = defaultValue;
			AllowChangeFontSize = defaultValue;
			AllowChangeFontColor = defaultValue;
			AllowChangeTextAlignment = defaultValue;
			AllowChangeTextBIU = defaultValue;
			AllowChangeShadow = defaultValue;
			AllowChangeStroke = defaultValue;
		}

		/// <summary>
		/// Compares all eight flags and does no null check on other. The public override calls it
		/// only after ruling out null and a differing type.
		/// </summary>
		protected bool Equals(TextPermissions other)
		{
			return AllowChangeText.Equals(other.AllowChangeText) && AllowChangeFont.Equals(other.AllowChangeFont) &&
				   AllowChangeFontSize.Equals(other.AllowChangeFontSize) && AllowChangeFontColor.Equals(other.AllowChangeFontColor) &&
				   AllowChangeTextAlignment.Equals(other.AllowChangeTextAlignment) && AllowChangeTextBIU.Equals(other.AllowChangeTextBIU) &&
				   AllowChangeShadow.Equals(other.AllowChangeShadow) && AllowChangeStroke.Equals(other.AllowChangeStroke);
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
			// A subclass instance never equals a base TextPermissions, even with identical flags,
			// because the runtime types must match exactly rather than merely be assignable.
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((TextPermissions)obj);
		}

		/// <summary>
		/// This is a shallow copy. The clone starts with no PropertyChanged subscribers of its own.
		/// </summary>
		public TextPermissions Clone()
		{
			// Every field here is a bool, so the memberwise copy gives the clone fully independent
			// flags. Only the event delegate is shared until it is cleared below.
			var clone = (TextPermissions)MemberwiseClone();
			clone.PropertyChanged = null;
			return clone;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			// The null-conditional call skips raising when nothing is subscribed, and each setter
			// supplies its own property name.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
