/*
 * Maps a row of dbo.LUCAlgrithmParams for LINQ to SQL, holding an XML string of regression
 * coefficients keyed by a GUID that is also the foreign key to a LUC. Each setter raises
 * PropertyChanging before and PropertyChanged after a real change, so a change tracker can record
 * the entity. The LUC setter keeps both ends of the one-to-one link in step and copies the LUC's
 * ID into LUCID. Once a LUC is loaded or assigned, LUCID can no longer be set directly.
 */
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.ComponentModel;
using System.Xml.Serialization;
using System;
namespace RenriTor.ExportRawDataTools
{
	/// <summary>
	///LUC算法结果实体类
	/// </summary>
	[Table(Name="dbo.LUCAlgrithmParams")]
	public class LUCAlgrithmParam : INotifyPropertyChanged, INotifyPropertyChanging
	{
		/// <summary>
		/// One shared instance with an empty property name, reused for every PropertyChanging
		/// notification.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		private System.Guid _LUCID;
		private string _XMLParams;
		private EntityRef<LUC> _LUC;
        public LUCAlgrithmParam()
		{
			this._LUC = default(EntityRef<LUC>);
		}
		
		[Column(Storage="_LUCID", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid LUCID
		{
			get
			{
				return this._LUCID;
			}
			set
			{
				// Assigning an equal value raises no events.
				if ((this._LUCID != value))
				{
					// While a LUC is loaded or assigned, the key must come from it, so a direct
					// change throws instead of letting the key and the LUC disagree.
					if (this._LUC.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._LUCID = value;
					this.SendPropertyChanged("LUCID");
				}
			}
		}
		/// <summary>
		/// 回归系数集合xml字符串
		/// </summary>
		[Column(Storage="_XMLParams", DbType="Text NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string XMLParams
		{
			get
			{
				return this._XMLParams;
			}
			set
			{
				if ((this._XMLParams != value))
				{
					this.SendPropertyChanging();
					this._XMLParams = value;
					this.SendPropertyChanged("XMLParams");
				}
			}
		}
		
		[Association(Name="LUC_LUCAlgrithmParam", Storage="_LUC", ThisKey="LUCID", OtherKey="ID", IsForeignKey=true)]
		public LUC LUC
		{
			get
			{
				return this._LUC.Entity;
			}
			set
			{
				LUC previousValue = this._LUC.Entity;
				// Also runs when nothing is loaded or assigned yet, so a first assignment of null
				// still marks the reference as assigned.
				if (((previousValue != value) 
							|| (this._LUC.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					// Break the old link on both sides before attaching the new LUC.
					if ((previousValue != null))
					{
						this._LUC.Entity = null;
						previousValue.LUCAlgrithmParam = null;
					}
					this._LUC.Entity = value;
					if ((value != null))
					{
						value.LUCAlgrithmParam = this;
						// Writes the field, not the property, so the foreign-key guard above does
						// not throw.
						this._LUCID = value.ID;
					}
					else
					{
						// With no LUC, the key falls back to Guid.Empty.
						this._LUCID = default(System.Guid);
					}
					this.SendPropertyChanged("LUC");
				}
			}
		}

		#region INotifyPropertyChanged protected method
		/// <summary>
		///A property was changed
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			// Raised only when a handler is subscribed.
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		/// <summary>
		/// The attempt was made to change a property
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		#endregion

		#region INotifyPropertyChanged public events
		/// <summary>
		/// Event was raised when the property was changed.<code>SendPropertyChanged</code>
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Event was raised when the property was changing.<code>SendPropertyChanging</code>
		/// </summary>
		public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
		#endregion
	}
}
