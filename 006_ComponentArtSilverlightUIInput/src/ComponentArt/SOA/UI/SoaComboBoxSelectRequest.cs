namespace ComponentArt.SOA.UI
{
	using System;
    using System.Collections.ObjectModel;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.Windows;

    [GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[DataContract(Name="SoaComboBoxSelectRequest", Namespace="http://schemas.datacontract.org/2004/07/ComponentArt.SOA.UI")]
	[DebuggerStepThrough()]
	public class SoaComboBoxSelectRequest : SoaComboBoxRequest {
		
		private ObservableCollection<SoaComboBoxColumn> ColumnsField;
		
		private int CountField;
		
		private ObservableCollection<SoaComboBoxDataCondition> FiltersField;
		
		private int OffsetField;
		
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
		public int Count {
			get {
				return this.CountField;
			}
			set {
				if ((this.CountField.Equals(value) != true)) {
					this.CountField = value;
					this.RaisePropertyChanged("Count");
				}
			}
		}
		
		[DataMember()]
		public ObservableCollection<SoaComboBoxDataCondition> Filters {
			get {
				return this.FiltersField;
			}
			set {
				if ((object.ReferenceEquals(this.FiltersField, value) != true)) {
					this.FiltersField = value;
					this.RaisePropertyChanged("Filters");
				}
			}
		}
		
		[DataMember()]
		public int Offset {
			get {
				return this.OffsetField;
			}
			set {
				if ((this.OffsetField.Equals(value) != true)) {
					this.OffsetField = value;
					this.RaisePropertyChanged("Offset");
				}
			}
		}
	}
}
