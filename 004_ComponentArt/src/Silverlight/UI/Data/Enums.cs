/*
 * Declares the grid's enumerations for running mode, data conditions, selection, vertical
 * scrolling, uploads, upload states and sorting, each member with an explicit integer value.
 */
using ComponentArt.Silverlight.UI;
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Automation.Peers;

namespace ComponentArt.Silverlight.UI.Data
{
    public enum DataGridRunningMode
    {
        Callback = 0,
        Client = 1
    }

    /// <summary>
    /// Same numbering as SoaDataGridDataConditionLogicalOperator.
    /// </summary>
    public enum DataGridDataConditionLogicalOperator
    {
        And = 0,
        Or = 1
    }

    /// <summary>
    /// Values match SoaDataGridDataConditionOperand one for one, so an integer cast between the two
    /// keeps each name, for example Contains is 5 in both.
    /// </summary>
    public enum DataGridDataConditionOperand
    {
        Equals = 0,
        LessThan = 1,
        LessThanOrEqual = 2,
        GreaterThan = 3,
        GreaterThanOrEqual = 4,
        Contains = 5,
        StartsWith = 6,
        NotEqualTo = 7,
        In = 8,
        NotIn = 9
    }

    public enum SelectionModeMode
    {
        Single = 0,
        Multiple = 1
    }

    public enum DataGridVerticalScrollMode
    {
        OnDemand = 0,
        Live = 1
    }

    public enum UploadTypeMode
    {
        Module = 0,
        Handler = 1,
        Soa = 2,
        WebService = 3,
        MultiPart = 4,
        WebClient = 5,
        Self = 6
    }

    /// <summary>
    /// Mirrors SoaSortDirection, Ascending 0 and Descending 1, so an integer cast converts
    /// directly.
    /// </summary>
    public enum SortDirection
    {
        Ascending = 0,
        Descending = 1
    }

    public enum UploadStates
    {
        Inactive = 0,
        InProgress = 1,
        Succeeded = 2,
        Failed = 3,
        TooBig = 4
    }
}
