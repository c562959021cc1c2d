/*
 * Declares the interface ladder for server-side controls. Every control has an Id and is
 * disposable; basic controls add fades, visibility, disabling and classes; clickable ones add
 * Click; and containers, labels, images and links build on those. Containers also enumerate their
 * child controls. IVirtualHandler is the one callback here, asked for a run of items by start
 * index and count.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A server-side control with a browser element of the same id.
    /// </summary>
    public interface IControl : IDisposable
    {
        string Id { get; }
    }

    public interface IBasicControl : IControl
    {
        uint FadeIn { get; set; }
        uint FadeOut { get; set; }
        bool Visible { get; set; }
        bool Disabled { get; set; }
        void AddClass(params string[] aClasses);
        void RemoveClass(params string[] aClasses);
    }

    public interface IClickableControl : IBasicControl
    {
        event EventHandler<EventArgs> Click;
    }

    public interface IContainerControl : IClickableControl, IEnumerable<IControl>
    {
        void Add(IControl aControl);
        /// <summary>
        /// Insert places the control at aIndex among the children, and Move and Remove address
        /// children by the same unsigned index.
        /// </summary>
        void Insert(IControl aControl, uint aIndex);
        void Move(uint aFrom, uint aTo);
        void Remove(uint aIndex);
        void Clear();
    }

    public interface ILabelControl : IBasicControl
    {
        string Text { get; set; }
    }

    public interface IImageControl : IClickableControl
    {
        string Uri { get; set; }
    }

    public interface IObservableImageControl : IImageControl
    {
        /// <summary>
        /// Error exists only on the observable image control, alongside the Click it inherits.
        /// </summary>
        event EventHandler<EventArgs> Error;
    }

    public interface ILinkControl : IClickableControl
    {
    }

    public interface IButtonControl : IClickableControl
    {
    }

    public interface IDropdownControl : IBasicControl
    {
    }

    public interface IPingControl : IControl
    {
    }

    public interface IPathControl
    {
    }

    public interface ITextboxControl
    {
    }

    public interface IVirtualContainer
    {
    }

    public interface IVirtualHandler
    {
        void Get(uint aStartIndex, uint aCount);
    }

    public interface IVisual<T>
    {
    }
}
