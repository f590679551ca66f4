/*
 * Writes to the Unity console when the debug flag is set or the code runs in the editor, and
 * applies string.Format only when arguments are supplied.
 */
using UnityEngine;

namespace platform
{
    public static class Log
    {
        public static void Print(bool debug, string format, params object[] args)
        {
            if (debug == true || Application.isEditor == true)
            {
                if (args != null && args.Length > 0)
                {
                    Debug.Log(string.Format(format, args));
                }
                else Debug.Log(format);
            }
        }
    }
}
