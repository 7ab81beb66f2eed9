namespace RenriTor.ExportRawDataTools
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;


    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.BookMark")]
    public partial class BookMark : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
        
        private System.Guid _id;
        
        private System.Guid _luc_id;
        
        private string _name;
        
        private string _description;
        
        private System.DateTime _start_at;
        
        private int _days;
        
        private System.Data.Linq.Binary _snapshot;
        
        private System.DateTime _create_at;
        
        private string _create_by;

        #region Extensibility Method Definitions
        partial void OnCreated();
        partial void OnidChanging(System.Guid value);
        partial void OnidChanged();
        partial void Onluc_idChanging(System.Guid value);
        partial void Onluc_idChanged();
        partial void OnnameChanging(string value);
        partial void OnnameChanged();
        partial void OndescriptionChanging(string value);
        partial void OndescriptionChanged();
        partial void Onstart_atChanging(System.DateTime value);
        partial void Onstart_atChanged();
        partial void OndaysChanging(int value);
        partial void OndaysChanged();
        partial void OnsnapshotChanging(System.Data.Linq.Binary value);
        partial void OnsnapshotChanged();
        partial void Oncreate_atChanging(System.DateTime value);
        partial void Oncreate_atChanged();
        partial void Oncreate_byChanging(string value);
        partial void Oncreate_byChanged();
        #endregion
        public BookMark()
        {
            OnCreated();
        }
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
        public System.Guid id
        {
            get
            {
                return this._id;
            }
            set
            {
                if ((this._id != value))
                {
                    this.OnidChanging(value);
                    this.SendPropertyChanging();
                    this._id = value;
                    this.SendPropertyChanged("id");
                    this.OnidChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_luc_id", DbType="UniqueIdentifier NOT NULL")]
        public System.Guid luc_id
        {
            get
            {
                return this._luc_id;
            }
            set
            {
                if ((this._luc_id != value))
                {
                    this.Onluc_idChanging(value);
                    this.SendPropertyChanging();
                    this._luc_id = value;
                    this.SendPropertyChanged("luc_id");
                    this.Onluc_idChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_name", DbType="NChar(255) NOT NULL", CanBeNull=false)]
        public string name
        {
            get
            {
                return this._name;
            }
            set
            {
                if ((this._name != value))
                {
                    this.OnnameChanging(value);
                    this.SendPropertyChanging();
                    this._name = value;
                    this.SendPropertyChanged("name");
                    this.OnnameChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_description", DbType="NText", UpdateCheck=UpdateCheck.Never)]
        public string description
        {
            get
            {
                return this._description;
            }
            set
            {
                if ((this._description != value))
                {
                    this.OndescriptionChanging(value);
                    this.SendPropertyChanging();
                    this._description = value;
                    this.SendPropertyChanged("description");
                    this.OndescriptionChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_start_at", DbType="DateTime NOT NULL")]
        public System.DateTime start_at
        {
            get
            {
                return this._start_at;
            }
            set
            {
                if ((this._start_at != value))
                {
                    this.Onstart_atChanging(value);
                    this.SendPropertyChanging();
                    this._start_at = value;
                    this.SendPropertyChanged("start_at");
                    this.Onstart_atChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_days", DbType="Int NOT NULL")]
        public int days
        {
            get
            {
                return this._days;
            }
            set
            {
                if ((this._days != value))
                {
                    this.OndaysChanging(value);
                    this.SendPropertyChanging();
                    this._days = value;
                    this.SendPropertyChanged("days");
                    this.OndaysChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_snapshot", DbType="Image NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public System.Data.Linq.Binary snapshot
        {
            get
            {
                return this._snapshot;
            }
            set
            {
                if ((this._snapshot != value))
                {
                    this.OnsnapshotChanging(value);
                    this.SendPropertyChanging();
                    this._snapshot = value;
                    this.SendPropertyChanged("snapshot");
                    this.OnsnapshotChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_create_at", DbType="DateTime NOT NULL")]
        public System.DateTime create_at
        {
            get
            {
                return this._create_at;
            }
            set
            {
                if ((this._create_at != value))
                {
                    this.Oncreate_atChanging(value);
                    this.SendPropertyChanging();
                    this._create_at = value;
                    this.SendPropertyChanged("create_at");
                    this.Oncreate_atChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_create_by", DbType="NChar(255)")]
        public string create_by
        {
            get
            {
                return this._create_by;
            }
            set
            {
                if ((this._create_by != value))
                {
                    this.Oncreate_byChanging(value);
                    this.SendPropertyChanging();
                    this._create_by = value;
                    this.SendPropertyChanged("create_by");
                    this.Oncreate_byChanged();
                }
            }
        }
        
        public event PropertyChangingEventHandler PropertyChanging;
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ScanRecord")]
    public partial class ScanRecord : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
        
        private System.Guid _acquiredFrom;
        
        private System.DateTime _startAt;
        
        private System.DateTime _endAt;
        
        private float _longitude;
        
        private float _latitude;
        
        private float _altitude;

        #region Extensibility Method Definitions
        partial void OnCreated();
        partial void OnacquiredFromChanging(System.Guid value);
        partial void OnacquiredFromChanged();
        partial void OnstartAtChanging(System.DateTime value);
        partial void OnstartAtChanged();
        partial void OnendAtChanging(System.DateTime value);
        partial void OnendAtChanged();
        partial void OnlongitudeChanging(float value);
        partial void OnlongitudeChanged();
        partial void OnlatitudeChanging(float value);
        partial void OnlatitudeChanged();
        partial void OnaltitudeChanging(float value);
        partial void OnaltitudeChanged();
        #endregion
        public ScanRecord()
        {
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
                if ((this._acquiredFrom != value))
                {
                    this.OnacquiredFromChanging(value);
                    this.SendPropertyChanging();
                    this._acquiredFrom = value;
                    this.SendPropertyChanged("acquiredFrom");
                    this.OnacquiredFromChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_startAt", DbType="DateTime NOT NULL", IsPrimaryKey=true)]
        public System.DateTime startAt
        {
            get
            {
                return this._startAt;
            }
            set
            {
                if ((this._startAt != value))
                {
                    this.OnstartAtChanging(value);
                    this.SendPropertyChanging();
                    this._startAt = value;
                    this.SendPropertyChanged("startAt");
                    this.OnstartAtChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_endAt", DbType="DateTime NOT NULL")]
        public System.DateTime endAt
        {
            get
            {
                return this._endAt;
            }
            set
            {
                if ((this._endAt != value))
                {
                    this.OnendAtChanging(value);
                    this.SendPropertyChanging();
                    this._endAt = value;
                    this.SendPropertyChanged("endAt");
                    this.OnendAtChanged();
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
        
        public event PropertyChangingEventHandler PropertyChanging;
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.LUC")]
    public partial class LUC : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
        
        private System.Guid _ID;
        
        private string _URLString;
        
        private System.DateTime _CreatedAt;
        
        private System.Nullable<float> _latitude;
        
        private System.Nullable<float> _longitude;
        
        private System.Nullable<float> _altitude;
        
        private string _Description;
        
        private bool _Actived;
        
        private System.Nullable<System.DateTime> _init_sync_date;
        
        private string _Remark;
        
        private EntityRef<LUCAlgrithmParam> _LUCAlgrithmParam;

        #region Extensibility Method Definitions
        partial void OnCreated();
        partial void OnIDChanging(System.Guid value);
        partial void OnIDChanged();
        partial void OnURLStringChanging(string value);
        partial void OnURLStringChanged();
        partial void OnCreatedAtChanging(System.DateTime value);
        partial void OnCreatedAtChanged();
        partial void OnlatitudeChanging(System.Nullable<float> value);
        partial void OnlatitudeChanged();
        partial void OnlongitudeChanging(System.Nullable<float> value);
        partial void OnlongitudeChanged();
        partial void OnaltitudeChanging(System.Nullable<float> value);
        partial void OnaltitudeChanged();
        partial void OnDescriptionChanging(string value);
        partial void OnDescriptionChanged();
        partial void OnActivedChanging(bool value);
        partial void OnActivedChanged();
        partial void Oninit_sync_dateChanging(System.Nullable<System.DateTime> value);
        partial void Oninit_sync_dateChanged();
        partial void OnRemarkChanging(string value);
        partial void OnRemarkChanged();
        #endregion
        public LUC()
        {
            this._LUCAlgrithmParam = default(EntityRef<LUCAlgrithmParam>);
            OnCreated();
        }
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
        public System.Guid ID
        {
            get
            {
                return this._ID;
            }
            set
            {
                if ((this._ID != value))
                {
                    this.OnIDChanging(value);
                    this.SendPropertyChanging();
                    this._ID = value;
                    this.SendPropertyChanged("ID");
                    this.OnIDChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_URLString", DbType="Text", UpdateCheck=UpdateCheck.Never)]
        public string URLString
        {
            get
            {
                return this._URLString;
            }
            set
            {
                if ((this._URLString != value))
                {
                    this.OnURLStringChanging(value);
                    this.SendPropertyChanging();
                    this._URLString = value;
                    this.SendPropertyChanged("URLString");
                    this.OnURLStringChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreatedAt", DbType="DateTime NOT NULL")]
        public System.DateTime CreatedAt
        {
            get
            {
                return this._CreatedAt;
            }
            set
            {
                if ((this._CreatedAt != value))
                {
                    this.OnCreatedAtChanging(value);
                    this.SendPropertyChanging();
                    this._CreatedAt = value;
                    this.SendPropertyChanged("CreatedAt");
                    this.OnCreatedAtChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_latitude", DbType="Float")]
        public System.Nullable<float> latitude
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
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_longitude", DbType="Float")]
        public System.Nullable<float> longitude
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
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_altitude", DbType="Float")]
        public System.Nullable<float> altitude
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
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Description", DbType="Text", UpdateCheck=UpdateCheck.Never)]
        public string Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                if ((this._Description != value))
                {
                    this.OnDescriptionChanging(value);
                    this.SendPropertyChanging();
                    this._Description = value;
                    this.SendPropertyChanged("Description");
                    this.OnDescriptionChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Actived", DbType="Bit NOT NULL")]
        public bool Actived
        {
            get
            {
                return this._Actived;
            }
            set
            {
                if ((this._Actived != value))
                {
                    this.OnActivedChanging(value);
                    this.SendPropertyChanging();
                    this._Actived = value;
                    this.SendPropertyChanged("Actived");
                    this.OnActivedChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_init_sync_date", DbType="DateTime")]
        public System.Nullable<System.DateTime> init_sync_date
        {
            get
            {
                return this._init_sync_date;
            }
            set
            {
                if ((this._init_sync_date != value))
                {
                    this.Oninit_sync_dateChanging(value);
                    this.SendPropertyChanging();
                    this._init_sync_date = value;
                    this.SendPropertyChanged("init_sync_date");
                    this.Oninit_sync_dateChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Remark", DbType="NVarChar(500)")]
        public string Remark
        {
            get
            {
                return this._Remark;
            }
            set
            {
                if ((this._Remark != value))
                {
                    this.OnRemarkChanging(value);
                    this.SendPropertyChanging();
                    this._Remark = value;
                    this.SendPropertyChanged("Remark");
                    this.OnRemarkChanged();
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="LUC_LUCAlgrithmParam", Storage="_LUCAlgrithmParam", ThisKey="ID", OtherKey="LUCID", IsUnique=true, IsForeignKey=false)]
        public LUCAlgrithmParam LUCAlgrithmParam
        {
            get
            {
                return this._LUCAlgrithmParam.Entity;
            }
            set
            {
                LUCAlgrithmParam previousValue = this._LUCAlgrithmParam.Entity;
				if (((previousValue != value) 
							|| (this._LUCAlgrithmParam.HasLoadedOrAssignedValue == false)))
				{
                    this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._LUCAlgrithmParam.Entity = null;
						previousValue.LUC = null;
					}
					this._LUCAlgrithmParam.Entity = value;
					if ((value != null))
					{
						value.LUC = this;
					}
					this.SendPropertyChanged("LUCAlgrithmParam");
				}
            }
        }
        
        public event PropertyChangingEventHandler PropertyChanging;
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        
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
