/*
 * Exception type carrying no message or data beyond its name.
 */
using System;

namespace WP8_Battery
{
    public class ApplicationNeedsToExit : Exception
    {
        public ApplicationNeedsToExit()
            : base()
        {
        }
    }
}
