// Stand-in for ArcGIS Pro: the base classes of the add-in's module, plug-ins and view models.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ArcGIS.Desktop.Framework.Contracts
{
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> propertyExpression)
        {
            return SetProperty(ref field, value, NameOf(propertyExpression));
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static string NameOf<T>(Expression<Func<T>> expression)
        {
            Expression body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            return (body as MemberExpression)?.Member.Name;
        }
    }

    public class WizardPage : PropertyChangedBase
    {
    }

    /// <summary>Base of the ribbon and pane plug-ins; the host gives the ID when it registers one.</summary>
    public abstract class PlugIn : PropertyChangedBase
    {
        private string _caption;
        private string _tooltip;
        private bool _enabled = true;

        public string ID { get; internal set; }
        public string Caption { get => _caption; set => SetProperty(ref _caption, value); }
        public string Tooltip { get => _tooltip; set => SetProperty(ref _tooltip, value); }
        public bool Enabled { get => _enabled; set => SetProperty(ref _enabled, value); }
    }

    #region Module
    public abstract class Module : PropertyChangedBase
    {
        public string ID { get; internal set; }

        internal bool CallInitialize() => Initialize();

        protected virtual bool Initialize() => true;
        protected virtual void Uninitialize() { }
        protected virtual bool CanUnload() => true;
        protected virtual Task OnReadSettingsAsync(ModuleSettingsReader settings) => Task.CompletedTask;
        protected virtual Task OnWriteSettingsAsync(ModuleSettingsWriter settings) => Task.CompletedTask;
    }

    /// <summary>The settings a project stored for a module.</summary>
    public class ModuleSettingsReader
    {
        private readonly IDictionary<string, object> _values;

        public ModuleSettingsReader(IDictionary<string, object> values) { _values = values; }

        public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>Collects the settings a module writes into the project.</summary>
    public class ModuleSettingsWriter
    {
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public void Add(string key, object value) { Values[key] = value; }
    }
    #endregion

    #region Plug-ins
    /// <summary>A ribbon button; as an ICommand (the plug-in wrapper) its Execute clicks it.</summary>
    public abstract class Button : PlugIn, System.Windows.Input.ICommand
    {
        protected virtual void OnClick() { }

        event EventHandler System.Windows.Input.ICommand.CanExecuteChanged { add { } remove { } }
        bool System.Windows.Input.ICommand.CanExecute(object parameter) => Enabled;
        void System.Windows.Input.ICommand.Execute(object parameter) => OnClick();
    }

    public class ComboBoxItem
    {
        public ComboBoxItem(string text) { Text = text; }

        public string Text { get; }

        public override string ToString() => Text;
    }

    /// <summary>A ribbon combo box; setting SelectedItem to another item calls OnSelectionChange.</summary>
    public abstract class ComboBox : PlugIn
    {
        private object _selectedItem;

        public ObservableCollection<object> ItemCollection { get; } = new ObservableCollection<object>();

        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (SetProperty(ref _selectedItem, value))
                    OnSelectionChange(value as ComboBoxItem);
            }
        }

        public void Add(object item) => ItemCollection.Add(item);
        public void Clear() => ItemCollection.Clear();

        protected virtual void OnSelectionChange(ComboBoxItem item) { }
        protected virtual void OnDropDownOpened() { }
    }

    /// <summary>A dock pane; Activate shows it, and Hide (or IsVisible = false) hides it and calls OnHidden.</summary>
    public class DockPane : PlugIn
    {
        private bool _isVisible;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (SetProperty(ref _isVisible, value) && !value)
                    OnHidden();
            }
        }

        public void Activate() => IsVisible = true;
        public void Hide() => IsVisible = false;

        protected virtual void OnHidden() { }
        protected virtual void OnHelpRequested() { }
    }

    public abstract class CustomControl : PlugIn
    {
    }

    public abstract class BackstageTab : PlugIn
    {
        internal Task CallInitializeAsync() => InitializeAsync();

        protected virtual Task InitializeAsync() => Task.CompletedTask;
        protected virtual Task UninitializeAsync() => Task.CompletedTask;
    }
    #endregion

    /// <summary>A pane of the application's pane area.</summary>
    public abstract class Pane : PropertyChangedBase
    {
        /// <summary>
        /// The body is empty here, so activating a pane changes nothing, whereas in ArcGIS Pro
        /// Activate makes that pane the active one.
        /// </summary>
        public virtual void Activate() { }
    }
}
