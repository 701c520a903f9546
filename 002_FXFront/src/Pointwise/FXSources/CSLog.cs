/*
 * Console logger that groups messages into named spaces, each with an on/off flag and a header
 * printed as a prefix in the form "HEADER:: message". Public methods pick a space and pass through
 * apply, which prints only when that space is active. message, ui, player and solver are also
 * gated on isTesterActive, which returns false, so they print whenever their space allows.
 */
using System;

namespace FXCore
{
    public class Logger
    {
        /// <summary>
        /// Fixed setting for one category: active decides whether its messages print, and header is
        /// the prefix.
        /// </summary>
        private struct Space
        {
            public readonly bool active;
            public readonly string header;

            public Space(bool active, string header)
            {
                this.active = active;
                this.header = header;
            }
        }

        private static readonly Space General = new Space(true, "LOGGER");
        /// <summary>
        /// Spaces built with false (UI, DisplayTime, DisplayLayout and Memory) drop every message
        /// routed to them. Since the fields are readonly, this flag is the only place to switch a
        /// space on or off.
        /// </summary>
        private static readonly Space UI = new Space(false, "UI");
        private static readonly Space Event = new Space(true, "EVENT");
        private static readonly Space Editor = new Space(true, "EDITOR");
        private static readonly Space DisplayTime = new Space(false, "DISPLAY_TIME");
        private static readonly Space DisplayLayout = new Space(false, "DISPLAY_LAYOUT");
        private static readonly Space Player = new Space(true, "PLAYER");
        private static readonly Space Network = new Space(true, "NETWORK");
        private static readonly Space Solver = new Space(true, "SOLVER");
        private static readonly Space InApp = new Space(true, "INAPP");
        private static readonly Space Exception = new Space(true, "EXCEPTION");
        private static readonly Space Memory = new Space(false, "MEMORY");
        private static readonly Space Test = new Space(true, "TEST");

        /// <summary>
        /// Single output point for every method here; it writes one line to the console.
        /// </summary>
        public static void print(string str, bool forcePrint = false)
        {
            Console.WriteLine(str);
        }

        private static bool isTesterActive
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Output takes the form "EDITOR:: text", with the space's header in front.
        /// </summary>
        private static void apply(Space space, string str, bool always)
        {
            if (space.active) {
                print(space.header + ":: " + str);
            }
        }

        public static void newLine()
        {
            print("");
        }

        public static void message(string msg)
        {
            if (!isTesterActive)
                print(msg);
        }

        public static void ui(string str, bool always = false)
        {
            if (!isTesterActive)
                apply(UI, str, always);
        }

        /// <summary>
        /// Repeats apply's active check inline and forwards always to print.
        /// </summary>
        public static void event_(string str, bool always = false)
        {
            if (Event.active) {
                print(Event.header + ":: " + str, always);
            }
        }

        public static void editor(string str, bool always = false)
        {
            apply(Editor, str, always);
        }

        public static void displayTime(string str, bool always = false)
        {
            apply(DisplayTime, str, always);
        }

        public static void displayLayout(string str, bool always = false)
        {
            apply(DisplayLayout, str, always);
        }

        public static void player(string str, bool always = false)
        {
            if (!isTesterActive)
                apply(Player, str, always);
        }

        public static void solver(string str, bool always = false)
        {
            if (!isTesterActive)
                apply(Solver, str, always);
        }

        public static void inapp(string str, bool always = false)
        {
            apply(InApp, str, always);
        }

        /// <summary>
        /// Exception messages go through the same active check as every other space.
        /// </summary>
        public static void exception(string str)
        {
            apply(Exception, str, true);
        }

        public static void test(string str, bool always = false)
        {
            apply(Test, str, always);
        }
    }
}
