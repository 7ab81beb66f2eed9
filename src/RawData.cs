#pragma warning disable 1591

namespace RenriTor.ExportRawDataTools
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.RawDatas")]
	public partial class RawData : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name, passed to every PropertyChanging raise
		/// so no new object is made per change; listeners therefore cannot tell from it which
		/// property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// First half of the composite primary key; besides its property setter, the RawData1
		/// setter also writes it directly.
		/// </summary>
		private System.Guid _acquiredFrom;
		
		private System.DateTime _acquiredAt;
		
		/// <summary>
		/// Backing field for the binary column A; _B below works the same way for column B.
		/// </summary>
		private System.Data.Linq.Binary _A;
		
		private System.Data.Linq.Binary _B;
		
		private float _heading;
		
		private float _pitch;
		
		private float _latitude;
		
		private float _longitude;
		
		private float _altitude;
		
		private float _energy;
		
		private float _temperature;
		
		private int _numberOfPhoton;
		
		private float _atomPressure;
		
		private float _humidity;
		
		private float _laserTemperature;
		
		private float _innerTemperature;
		
		private float _innerHumidity;
		
		/// <summary>
		/// These four nullable fields map the only columns without NOT NULL; null here stands for
		/// SQL NULL.
		/// </summary>
		private System.Nullable<float> _rainRate;
		
		private System.Nullable<float> _windSpeed;
		
		private System.Nullable<float> _windDirection;
		
		private System.Nullable<float> _dewPoint;
		
		private float _resolution;
		
		/// <summary>
		/// Holds the partner row on the end of the self-association that is not the foreign key
		/// (see RawData2).
		/// </summary>
		private EntityRef<RawData> _RawData2;
		
		/// <summary>
		/// Holds the partner row on the foreign-key end (see RawData1); once it is loaded or
		/// assigned, the key properties of this row refuse changes.
		/// </summary>
		private EntityRef<RawData> _RawData1;
		
    #region Extensibility Method Definitions
    /// <summary>
    /// Partial method hooks: the language drops calls to a partial method that has no
    /// implementation, so unimplemented ones cost nothing; an implementation can check a new value
    /// in a Changing hook or react in a Changed hook.
    /// </summary>
    partial void OnCreated();
    partial void OnacquiredFromChanging(System.Guid value);
    partial void OnacquiredFromChanged();
    partial void OnacquiredAtChanging(System.DateTime value);
    partial void OnacquiredAtChanged();
    partial void OnAChanging(System.Data.Linq.Binary value);
    partial void OnAChanged();
    partial void OnBChanging(System.Data.Linq.Binary value);
    partial void OnBChanged();
    partial void OnheadingChanging(float value);
    partial void OnheadingChanged();
    partial void OnpitchChanging(float value);
    partial void OnpitchChanged();
    partial void OnlatitudeChanging(float value);
    partial void OnlatitudeChanged();
    partial void OnlongitudeChanging(float value);
    partial void OnlongitudeChanged();
    partial void OnaltitudeChanging(float value);
    partial void OnaltitudeChanged();
    partial void OnenergyChanging(float value);
    partial void OnenergyChanged();
    partial void OntemperatureChanging(float value);
    partial void OntemperatureChanged();
    partial void OnnumberOfPhotonChanging(int value);
    partial void OnnumberOfPhotonChanged();
    partial void OnatomPressureChanging(float value);
    partial void OnatomPressureChanged();
    partial void OnhumidityChanging(float value);
    partial void OnhumidityChanged();
    partial void OnlaserTemperatureChanging(float value);
    partial void OnlaserTemperatureChanged();
    partial void OninnerTemperatureChanging(float value);
    partial void OninnerTemperatureChanged();
    partial void OninnerHumidityChanging(float value);
    partial void OninnerHumidityChanged();
    partial void OnrainRateChanging(System.Nullable<float> value);
    partial void OnrainRateChanged();
    partial void OnwindSpeedChanging(System.Nullable<float> value);
    partial void OnwindSpeedChanged();
    partial void OnwindDirectionChanging(System.Nullable<float> value);
    partial void OnwindDirectionChanged();
    partial void OndewPointChanging(System.Nullable<float> value);
    partial void OndewPointChanged();
    partial void OnresolutionChanging(float value);
    partial void OnresolutionChanged();
    #endregion

        /// <summary>
        /// Both EntityRef fields start neither loaded nor assigned, which is what lets the key
        /// setters run on a new object; OnCreated is called last so an implementation sees them in
        /// that state.
        /// </summary>
        public RawData()
        {
			this._RawData2 = default(EntityRef<RawData>);
			this._RawData1 = default(EntityRef<RawData>);
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acquiredFrom", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid acquiredFrom
		{
			get
			{
				return this._acquiredFrom;
			}
			set
			{
				// Setting the value the field already holds does nothing: no hook and no events.
				if ((this._acquiredFrom != value))
				{
					// Once RawData1 has been loaded or assigned, the key comes from that partner,
					// so changing it here throws ForeignKeyReferenceAlreadyHasValueException
					// before anything changes; set the key before assigning RawData1, or change it
					// by assigning a different RawData1.
					if (this._RawData1.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					// If OnacquiredFromChanging throws, the field keeps its old value and no event
					// has been raised yet. Every column setter below keeps this same order.
					this.OnacquiredFromChanging(value);
					this.SendPropertyChanging();
					this._acquiredFrom = value;
					this.SendPropertyChanged("acquiredFrom");
					this.OnacquiredFromChanged();
				}
			}
		}
		
		/// <summary>
		/// Second half of the composite key, under the same RawData1 rule as acquiredFrom.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_acquiredAt", DbType="DateTime NOT NULL", IsPrimaryKey=true)]
		public System.DateTime acquiredAt
		{
			get
			{
				return this._acquiredAt;
			}
			set
			{
				if ((this._acquiredAt != value))
				{
					if (this._RawData1.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnacquiredAtChanging(value);
					this.SendPropertyChanging();
					this._acquiredAt = value;
					this.SendPropertyChanged("acquiredAt");
					this.OnacquiredAtChanged();
				}
			}
		}
		
		/// <summary>
		/// UpdateCheck.Never keeps this column out of the optimistic concurrency check that LINQ to
		/// SQL adds to UPDATE statements, since SQL Server cannot compare Image values in such a
		/// check. CanBeNull=false matches the NOT NULL column.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_A", UpdateCheck=UpdateCheck.Never, DbType="Image NOT NULL", CanBeNull=false)]
		public System.Data.Linq.Binary A
		{
			get
			{
				return this._A;
			}
			set
			{
				if ((this._A != value))
				{
					this.OnAChanging(value);
					this.SendPropertyChanging();
					this._A = value;
					this.SendPropertyChanged("A");
					this.OnAChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_B", UpdateCheck=UpdateCheck.Never, DbType="Image NOT NULL", CanBeNull=false)]
		public System.Data.Linq.Binary B
		{
			get
			{
				return this._B;
			}
			set
			{
				if ((this._B != value))
				{
					this.OnBChanging(value);
					this.SendPropertyChanging();
					this._B = value;
					this.SendPropertyChanged("B");
					this.OnBChanged();
				}
			}
		}
		
		/// <summary>
		/// Float columns map to float properties; each setter follows the pattern shown for
		/// acquiredFrom, without the key check.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_heading", DbType="Float NOT NULL")]
		public float heading
		{
			get
			{
				return this._heading;
			}
			set
			{
				// NaN is never equal to itself, so assigning float.NaN to a field that already
				// holds NaN still passes this check and raises both events again.
				if ((this._heading != value))
				{
					this.OnheadingChanging(value);
					this.SendPropertyChanging();
					this._heading = value;
					this.SendPropertyChanged("heading");
					this.OnheadingChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_pitch", DbType="Float NOT NULL")]
		public float pitch
		{
			get
			{
				return this._pitch;
			}
			set
			{
				if ((this._pitch != value))
				{
					this.OnpitchChanging(value);
					this.SendPropertyChanging();
					this._pitch = value;
					this.SendPropertyChanged("pitch");
					this.OnpitchChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_latitude", DbType="Float NOT NULL")]
		public float latitude
		{
			get
			{
				return this._latitude;
			}
			set
			{
				if ((this._latitude != value))
				{
					this.OnlatitudeChanging(value);
					this.SendPropertyChanging();
					this._latitude = value;
					this.SendPropertyChanged("latitude");
					this.OnlatitudeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_longitude", DbType="Float NOT NULL")]
		public float longitude
		{
			get
			{
				return this._longitude;
			}
			set
			{
				if ((this._longitude != value))
				{
					this.OnlongitudeChanging(value);
					this.SendPropertyChanging();
					this._longitude = value;
					this.SendPropertyChanged("longitude");
					this.OnlongitudeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_altitude", DbType="Float NOT NULL")]
		public float altitude
		{
			get
			{
				return this._altitude;
			}
			set
			{
				if ((this._altitude != value))
				{
					this.OnaltitudeChanging(value);
					this.SendPropertyChanging();
					this._altitude = value;
					this.SendPropertyChanged("altitude");
					this.OnaltitudeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_energy", DbType="Float NOT NULL")]
		public float energy
		{
			get
			{
				return this._energy;
			}
			set
			{
				if ((this._energy != value))
				{
					this.OnenergyChanging(value);
					this.SendPropertyChanging();
					this._energy = value;
					this.SendPropertyChanged("energy");
					this.OnenergyChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_temperature", DbType="Float NOT NULL")]
		public float temperature
		{
			get
			{
				return this._temperature;
			}
			set
			{
				if ((this._temperature != value))
				{
					this.OntemperatureChanging(value);
					this.SendPropertyChanging();
					this._temperature = value;
					this.SendPropertyChanged("temperature");
					this.OntemperatureChanged();
				}
			}
		}
		
		/// <summary>
		/// The only integer column of the table.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_numberOfPhoton", DbType="Int NOT NULL")]
		public int numberOfPhoton
		{
			get
			{
				return this._numberOfPhoton;
			}
			set
			{
				if ((this._numberOfPhoton != value))
				{
					this.OnnumberOfPhotonChanging(value);
					this.SendPropertyChanging();
					this._numberOfPhoton = value;
					this.SendPropertyChanged("numberOfPhoton");
					this.OnnumberOfPhotonChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_atomPressure", DbType="Float NOT NULL")]
		public float atomPressure
		{
			get
			{
				return this._atomPressure;
			}
			set
			{
				if ((this._atomPressure != value))
				{
					this.OnatomPressureChanging(value);
					this.SendPropertyChanging();
					this._atomPressure = value;
					this.SendPropertyChanged("atomPressure");
					this.OnatomPressureChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_humidity", DbType="Float NOT NULL")]
		public float humidity
		{
			get
			{
				return this._humidity;
			}
			set
			{
				if ((this._humidity != value))
				{
					this.OnhumidityChanging(value);
					this.SendPropertyChanging();
					this._humidity = value;
					this.SendPropertyChanged("humidity");
					this.OnhumidityChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_laserTemperature", DbType="Float NOT NULL")]
		public float laserTemperature
		{
			get
			{
				return this._laserTemperature;
			}
			set
			{
				if ((this._laserTemperature != value))
				{
					this.OnlaserTemperatureChanging(value);
					this.SendPropertyChanging();
					this._laserTemperature = value;
					this.SendPropertyChanged("laserTemperature");
					this.OnlaserTemperatureChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_innerTemperature", DbType="Float NOT NULL")]
		public float innerTemperature
		{
			get
			{
				return this._innerTemperature;
			}
			set
			{
				if ((this._innerTemperature != value))
				{
					this.OninnerTemperatureChanging(value);
					this.SendPropertyChanging();
					this._innerTemperature = value;
					this.SendPropertyChanged("innerTemperature");
					this.OninnerTemperatureChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_innerHumidity", DbType="Float NOT NULL")]
		public float innerHumidity
		{
			get
			{
				return this._innerHumidity;
			}
			set
			{
				if ((this._innerHumidity != value))
				{
					this.OninnerHumidityChanging(value);
					this.SendPropertyChanging();
					this._innerHumidity = value;
					this.SendPropertyChanged("innerHumidity");
					this.OninnerHumidityChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_rainRate", DbType="Float")]
		public System.Nullable<float> rainRate
		{
			get
			{
				return this._rainRate;
			}
			set
			{
				// Lifted != treats two nulls as equal and null as different from any number, so
				// changing rainRate from null to 0 raises the events, while assigning null over
				// null does not.
				if ((this._rainRate != value))
				{
					this.OnrainRateChanging(value);
					this.SendPropertyChanging();
					this._rainRate = value;
					this.SendPropertyChanged("rainRate");
					this.OnrainRateChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_windSpeed", DbType="Float")]
		public System.Nullable<float> windSpeed
		{
			get
			{
				return this._windSpeed;
			}
			set
			{
				if ((this._windSpeed != value))
				{
					this.OnwindSpeedChanging(value);
					this.SendPropertyChanging();
					this._windSpeed = value;
					this.SendPropertyChanged("windSpeed");
					this.OnwindSpeedChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_windDirection", DbType="Float")]
		public System.Nullable<float> windDirection
		{
			get
			{
				return this._windDirection;
			}
			set
			{
				if ((this._windDirection != value))
				{
					this.OnwindDirectionChanging(value);
					this.SendPropertyChanging();
					this._windDirection = value;
					this.SendPropertyChanged("windDirection");
					this.OnwindDirectionChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_dewPoint", DbType="Float")]
		public System.Nullable<float> dewPoint
		{
			get
			{
				return this._dewPoint;
			}
			set
			{
				if ((this._dewPoint != value))
				{
					this.OndewPointChanging(value);
					this.SendPropertyChanging();
					this._dewPoint = value;
					this.SendPropertyChanged("dewPoint");
					this.OndewPointChanged();
				}
			}
		}
		
		/// <summary>
		/// resolution is NOT NULL, unlike the four nullable columns before it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_resolution", DbType="Float NOT NULL")]
		public float resolution
		{
			get
			{
				return this._resolution;
			}
			set
			{
				if ((this._resolution != value))
				{
					this.OnresolutionChanging(value);
					this.SendPropertyChanging();
					this._resolution = value;
					this.SendPropertyChanged("resolution");
					this.OnresolutionChanged();
				}
			}
		}
		
		/// <summary>
		/// RawData2 and RawData1 are the two ends of association RawData_RawData, which joins on
		/// acquiredFrom and acquiredAt on both sides, so the partner row carries the same key as
		/// this one. This end is not the foreign key, and IsUnique marks it as one-to-one.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="RawData_RawData", Storage="_RawData2", ThisKey="acquiredFrom,acquiredAt", OtherKey="acquiredFrom,acquiredAt", IsUnique=true, IsForeignKey=false)]
		public RawData RawData2
		{
			get
			{
				return this._RawData2.Entity;
			}
			set
			{
				RawData previousValue = this._RawData2.Entity;
				// The body runs when the partner changes or when this reference has never been
				// loaded or assigned, so the first assignment goes through even if it repeats the
				// current null.
				if (((previousValue != value) 
							|| (this._RawData2.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					// The own reference is cleared before the old partner P is told, which ends
					// the mutual calls: P.RawData1 = null calls back this.RawData2 = null, which
					// now finds null already assigned and returns without doing anything.
					if ((previousValue != null))
					{
						this._RawData2.Entity = null;
						previousValue.RawData1 = null;
					}
					// value.RawData1 = this calls back into this setter, which stops because
					// _RawData2 already holds value; that call also copies this row's key into
					// value.
					this._RawData2.Entity = value;
					if ((value != null))
					{
						value.RawData1 = this;
					}
					this.SendPropertyChanged("RawData2");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="RawData_RawData", Storage="_RawData1", ThisKey="acquiredFrom,acquiredAt", OtherKey="acquiredFrom,acquiredAt", IsForeignKey=true)]
		public RawData RawData1
		{
			get
			{
				return this._RawData1.Entity;
			}
			set
			{
				// The foreign-key end: it follows the same detach-then-attach steps as RawData2
				// and also rewrites this row's key.
				RawData previousValue = this._RawData1.Entity;
				if (((previousValue != value) 
							|| (this._RawData1.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._RawData1.Entity = null;
						previousValue.RawData2 = null;
					}
					this._RawData1.Entity = value;
					if ((value != null))
					{
						value.RawData2 = this;
						// The key goes straight into the fields, not through acquiredFrom and
						// acquiredAt, whose setters would throw now that _RawData1 is assigned; no
						// change events are raised for the two key properties. Example: with a
						// partner keyed (g, t), this row's key becomes (g, t).
						this._acquiredFrom = value.acquiredFrom;
						this._acquiredAt = value.acquiredAt;
					}
					else
					{
						// Detaching the partner resets both key fields to their type defaults, so
						// the row no longer keeps the key it had.
						this._acquiredFrom = default(System.Guid);
						this._acquiredAt = default(System.DateTime);
					}
					this.SendPropertyChanged("RawData1");
				}
			}
		}
		
		/// <summary>
		/// Raised with the shared empty-name args before each change; LINQ to SQL change tracking
		/// listens to this event.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		/// <summary>
		/// Raised after each change with the property's name, which bindings and other listeners
		/// use to refresh.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Does nothing when no handler is subscribed.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Unlike SendPropertyChanging, this builds new args on every call because they carry the
		/// name; it also does nothing without subscribers.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
#pragma warning restore 1591
