// Plain stand-in for the Awesomium web control, which can't be had and is not rebuilt: setting
// Source shows the address and raises DocumentReady; Bind keeps the script handlers.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Awesomium.Core;

namespace Awesomium.Core
{
    public class DocumentReadyEventArgs : EventArgs
    {
    }

    public class ContextMenuEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class JavascriptMethodEventArgs : EventArgs
    {
        public string MethodName { get; set; }
        public JSValue[] Arguments { get; set; }
    }

    public delegate JSValue JavascriptMethodEventHandler(object sender, JavascriptMethodEventArgs e);

    public class JSValue
    {
        private readonly object value;

        public JSValue(object value)
        {
            this.value = value;
        }

        public static explicit operator string(JSValue v)
        {
            return v.value as string;
        }
    }

    public class JSObject
    {
        public readonly Dictionary<string, JavascriptMethodEventHandler> Handlers = new Dictionary<string, JavascriptMethodEventHandler>();

        public void Bind(string name, JavascriptMethodEventHandler handler)
        {
            Handlers[name] = handler;
        }
    }
}

namespace Awesomium.Windows.Controls
{
    public delegate void DocumentReadyEventHandler(object sender, DocumentReadyEventArgs e);
    public delegate void ShowContextMenuEventHandler(object sender, Awesomium.Core.ContextMenuEventArgs e);

    public class WebControl : ContentControl
    {
        private Uri source;
        private readonly Dictionary<string, JSObject> globals = new Dictionary<string, JSObject>();

        public event DocumentReadyEventHandler DocumentReady;
        public event ShowContextMenuEventHandler ShowContextMenu;

        public bool IsDocumentReady { get; private set; }

        public Uri Source
        {
            get { return source; }
            // Unlike Awesomium, which loads the page and raises DocumentReady later once its DOM
            // is ready, this stub only shows the address as text and raises DocumentReady at once
            // inside the setter.
            set
            {
                source = value;
                Content = value == null ? null : value.ToString();
                IsDocumentReady = true;
                if (DocumentReady != null) DocumentReady(this, new DocumentReadyEventArgs());
            }
        }

        public JSObject CreateGlobalJavascriptObject(string name)
        {
            if (!globals.ContainsKey(name))
            {
                globals[name] = new JSObject();
            }
            return globals[name];
        }

        /// <summary>
        /// Runs no script, unlike Awesomium.
        /// </summary>
        public void ExecuteJavascript(string script)
        {
        }
    }
}
