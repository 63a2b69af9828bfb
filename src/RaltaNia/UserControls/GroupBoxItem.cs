/*
 * Change-notifying model behind one GroupBoxControl. Each property setter stores its value and
 * raises PropertyChanged with the property's own name, which is the path the control's bindings
 * use. DeviceId, Reserved, robot and module_type are plain fields, so changing them refreshes no
 * bound text.
 */
using System.ComponentModel;

namespace RaltaNia.UserControls
{
	public partial class GroupBoxControl
	{
		public class GroupBoxItem : INotifyPropertyChanged
        {
			/// <summary>
			/// BkConverter compares these as ints, so Nomal, PrepareUpdate and Updating are 0, 1
			/// and 2, and their order must stay as it is.
			/// </summary>
			public enum BackgroudState{ Nomal,PrepareUpdate,Updating}
			public GroupBoxItem() { }

			public event PropertyChangedEventHandler PropertyChanged;

			private string Module_type;
			public byte module_type;
			
			private byte Id;
			private int Value;
			private uint Loader_version;
			private uint App_version;
			public byte[] DeviceId;
			public uint Reserved;
			private int BkState;
			public robot_property_t robot;

			public uint LoaderVersion
			{
				get
				{
					return Loader_version;
				}
				set
				{
					Loader_version = value;
					if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("LoaderVersion"));
				}
			}
			public uint AppVersion
			{
				get
				{
					return App_version;
				}
				set
				{
					App_version = value;
					if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("AppVersion"));
				}
			}
			public string ModuleType
			{
				get
				{
					return Module_type;
				}
				set
				{
					Module_type = value;
					if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ModuleType"));
				}
			}
			public byte ModuleId
			{
				get
				{
					return Id;
				}
				set
				{
					Id = value;
					if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ModuleId"));
				}
			}
			public int ProgressValue
			{
				get
				{
					return Value;
				}
				set
				{
					Value = value;
					if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ProgressValue"));
				}
			}
			/// <summary>
			/// Stored as an int rather than a BackgroudState, so the binding hands BkConverter an
			/// int it can cast directly.
			/// </summary>
			public int BKGroudState
			{
				get
				{
					return BkState;
				}
				set
				{
					BkState = value;
					if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("BKGroudState"));
				}
			}
		}
	}
}
