/*
 * A basic control with an integer value, a maximum and an indeterminate switch.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public interface IProgress : IBasicControl
    {
        int MaxValue { get; set; }
        void SetIndeterminate(bool aIndeterminate);
        int Value { get; set; }
    }
}
