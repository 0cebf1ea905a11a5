/*
 * Sends messages to the main form when its window handle exists and to the console otherwise; the
 * static form field must be set first.
 */
using System;

namespace FelicaTest
{
    /// <summary>
    /// メッセージ出力
    /// </summary>
    public class Util
    {
        /// <summary>
        /// While null, every message goes to the console.
        /// </summary>
        public static MainForm form;
        public static Felica felica;

        /// <summary>
        /// デバッグ欄の先頭にメッセージを書く（窓が無いときはコンソールへ）
        /// </summary>
        public static void PrintMessage(string message)
        {
            if (!HasWindow())
            {
                Console.WriteLine(message);
            }
            else if (form.MessageEnabled)
            {
                form.SetMessage(message);
            }
        }

        /// <summary>
        /// status が true ならステータスバーにも書く
        /// </summary>
        public static void PrintMessage(bool status, string message)
        {
            if (status && HasWindow())
            {
                form.SetStatusBar(message);
            }
            // Still runs the console or debug routing, so a status message also appears there.
            PrintMessage(message);
        }

        // 窓ができていて、まだあるか
        private static bool HasWindow()
        {
            return form != null && form.IsHandleCreated;
        }
    }
}
