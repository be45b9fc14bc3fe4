// Part 006: the client forms of the ComboBox service's request, response, column and condition
// types, with the data members of part 016's server types (same names and contract namespace), in
// the style of SoaComboBoxSelectRequest.cs.
namespace ComponentArt.SOA.UI
{
	using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[DataContract(Name="SoaComboBoxRequest", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
	[KnownType(typeof(SoaComboBoxSelectRequest))]
	[KnownType(typeof(SoaComboBoxInsertRequest))]
	[DebuggerStepThrough()]
	public class SoaComboBoxRequest : INotifyPropertyChanged {
		
		private object TagField;
		
		[DataMember()]
		public object Tag {
			get {
				return this.TagField;
			}
			set {
				if ((object.ReferenceEquals(this.TagField, value) != true)) {
					this.TagField = value;
					this.RaisePropertyChanged("Tag");
				}
			}
		}
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected void RaisePropertyChanged(string propertyName) {
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if ((propertyChanged != null)) {
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[DataContract(Name="SoaComboBoxInsertRequest", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
	[DebuggerStepThrough()]
	public class SoaComboBoxInsertRequest : SoaComboBoxRequest {
		
		private ObservableCollection<SoaComboBoxColumn> ColumnsField;
		
		private ObservableCollection<object> ValuesField;
		
		[DataMember()]
		public ObservableCollection<SoaComboBoxColumn> Columns {
			get {
				return this.ColumnsField;
			}
			set {
				if ((object.ReferenceEquals(this.ColumnsField, value) != true)) {
					this.ColumnsField = value;
					this.RaisePropertyChanged("Columns");
				}
			}
		}
		
		[DataMember()]
		public ObservableCollection<object> Values {
			get {
				return this.ValuesField;
			}
			set {
				if ((object.ReferenceEquals(this.ValuesField, value) != true)) {
					this.ValuesField = value;
					this.RaisePropertyChanged("Values");
				}
			}
		}
	}

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[DataContract(Name="SoaComboBoxResponse", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
	[KnownType(typeof(SoaComboBoxSelectResponse))]
	[KnownType(typeof(SoaComboBoxInsertResponse))]
	[DebuggerStepThrough()]
	public class SoaComboBoxResponse : INotifyPropertyChanged {
		
		private object TagField;
		
		[DataMember()]
		public object Tag {
			get {
				return this.TagField;
			}
			set {
				if ((object.ReferenceEquals(this.TagField, value) != true)) {
					this.TagField = value;
					this.RaisePropertyChanged("Tag");
				}
			}
		}
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected void RaisePropertyChanged(string propertyName) {
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if ((propertyChanged != null)) {
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[DataContract(Name="SoaComboBoxInsertResponse", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
	[DebuggerStepThrough()]
	public class SoaComboBoxInsertResponse : SoaComboBoxResponse {
	}

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[DataContract(Name="SoaComboBoxSelectResponse", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
	[DebuggerStepThrough()]
	public class SoaComboBoxSelectResponse : SoaComboBoxResponse {
		
		private ObservableCollection<Dictionary<string, object>> DataField;
		
		private int ItemCountField;
		
		[DataMember()]
		public ObservableCollection<Dictionary<string, object>> Data {
			get {
				return this.DataField;
			}
			set {
				if ((object.ReferenceEquals(this.DataField, value) != true)) {
					this.DataField = value;
					this.RaisePropertyChanged("Data");
				}
			}
		}
		
		[DataMember()]
		public int ItemCount {
			get {
				return this.ItemCountField;
			}
			set {
				if ((this.ItemCountField.Equals(value) != true)) {
					this.ItemCountField = value;
					this.RaisePropertyChanged("ItemCount");
				}
			}
		}
	}

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[DataContract(Name="SoaComboBoxColumn", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
	[DebuggerStepThrough()]
	public class SoaComboBoxColumn : INotifyPropertyChanged {
		
		private string NameField;
		
		[DataMember()]
		public string Name {
			get {
				return this.NameField;
			}
			set {
				if ((object.ReferenceEquals(this.NameField, value) != true)) {
					this.NameField = value;
					this.RaisePropertyChanged("Name");
				}
			}
		}
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected void RaisePropertyChanged(string propertyName) {
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if ((propertyChanged != null)) {
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[DataContract(Name="SoaComboBoxDataCondition", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
	[KnownType(typeof(object[]))]
	[DebuggerStepThrough()]
	public class SoaComboBoxDataCondition : INotifyPropertyChanged {
		
		private string DataFieldNameField;
		
		private object DataFieldValueField;
		
		private SoaComboBoxDataConditionOperand OperandField;
		
		[DataMember()]
		public string DataFieldName {
			get {
				return this.DataFieldNameField;
			}
			set {
				if ((object.ReferenceEquals(this.DataFieldNameField, value) != true)) {
					this.DataFieldNameField = value;
					this.RaisePropertyChanged("DataFieldName");
				}
			}
		}
		
		[DataMember()]
		public object DataFieldValue {
			get {
				return this.DataFieldValueField;
			}
			set {
				if ((object.ReferenceEquals(this.DataFieldValueField, value) != true)) {
					this.DataFieldValueField = value;
					this.RaisePropertyChanged("DataFieldValue");
				}
			}
		}
		
		[DataMember()]
		public SoaComboBoxDataConditionOperand Operand {
			get {
				return this.OperandField;
			}
			set {
				if ((this.OperandField.Equals(value) != true)) {
					this.OperandField = value;
					this.RaisePropertyChanged("Operand");
				}
			}
		}
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected void RaisePropertyChanged(string propertyName) {
			PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
			if ((propertyChanged != null)) {
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
