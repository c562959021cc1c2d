using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Assertions that always evaluate their condition and throw when it is false.
    /// </summary>
    public static class Do
    {
        public static void Assert(bool aCondition)
        {
            Assert(aCondition, "Assertion failed");
        }

        public static void Assert(bool aCondition, string aMessage)
        {
            if (!aCondition)
            {
                throw new InvalidOperationException(aMessage);
            }
        }
    }
}
