namespace IxreVex.Client.WinUI.IxreVex_Client_WinUI_XamlTypeInfo
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Concurrent;
    using global::System.Collections.Generic;

    using global::Microsoft.Windows.Globalization;
    using global::Microsoft.UI.Xaml.Interop;
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Markup;
    using global::Microsoft.UI.Xaml.Media;
    using global::LiveChartsCore.SkiaSharpView.Uno.WinUI;

    internal delegate void Setter(object instance, object value);
    internal delegate object Getter(object instance);
    internal delegate object Activator();
    
    internal delegate void AddToCollection(object instance, object item);
    internal delegate void AddToDictionary(object instance, object key, object item);
    
    internal delegate void StaticInitializer();
    
    internal delegate object BoxInstanceMethod(object instance);
    
    internal delegate object CreateFromStringMethod(string args);

}
