using ArcGIS.Desktop.Framework.Contracts;

namespace RiMAP.Common;

/// <summary>
/// Bindable base for row models that are not ArcGIS plug-ins. SetProperty and the change
/// notification come from ArcGIS Pro's PropertyChangedBase.
/// </summary>
public abstract class BindableBase : PropertyChangedBase
{
}
