/*
 * Parses a command-line array against options registered with AddOption, and prints usage text
 * when parsing fails. Options must be added before a successful Parse, after which AddOption
 * throws. Parse walks the arguments once and stores each recognised option with the values it
 * consumed in parsedArgs. It then checks that every required option appeared. GetOptionArgs,
 * GetOptionArg and OptionExists read only that parsed dictionary, so they report nothing until
 * Parse has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ToolsCommonLibrary.CommandLine
{
    public class CLI
    {
        /// <summary>
        /// One registered option. NumArgs is the exact count of values to consume. CaptureAll
        /// overrides NumArgs and takes every value up to the next option name. HideUsage leaves the
        /// option out of the usage listing.
        /// </summary>
        private class Option
        {
            public int NumArgs
            {
                get;
                set;
            }

            public string Desc
            {
                get;
                set;
            }

            public string Name
            {
                get;
                set;
            }

            public bool CaptureAll
            {
                get;
                set;
            }

            public bool Required
            {
                get;
                set;
            }

            public bool HideUsage
            {
                get;
                set;
            }

            public Option(string name, string desc, bool required, int numArgs, bool captureAll, bool hideUsage)
            {
                Name = name;
                Desc = desc;
                NumArgs = numArgs;
                CaptureAll = captureAll;
                Required = required;
                HideUsage = hideUsage;
            }

            /// <summary>
            /// Returns an empty string for hidden options, which Usage uses as its signal to skip
            /// them.
            /// </summary>
            public string GetUsage()
            {
                if(HideUsage)
                    return string.Empty;

                var sb = new StringBuilder();
                sb.AppendLine(Name + ",\t" + (Required ? "required" : "optional"));
                sb.AppendLine();
                sb.AppendLine("\t" + Desc);
                sb.AppendLine();

                return sb.ToString();
            }
        }

        public string Summary
        {
            get;
            set;
        }

        /// <summary>
        /// Set only by a Parse that succeeds; after that, AddOption refuses new options.
        /// </summary>
        private bool parsed = false;
        private Dictionary<string, Option> expectedArgs;
        /// <summary>
        /// Keys are option names. Values are the arguments taken after each name; for an option
        /// with NumArgs 0 the list is empty.
        /// </summary>
        private Dictionary<string, List<string>> parsedArgs;
        private string[] args;

        public CLI(string[] args)
        {
            this.args = args;
            this.expectedArgs = new Dictionary<string, Option>();
            this.parsedArgs = new Dictionary<string,List<string>>();
        }

        /// <summary>
        /// Prints the message, the Summary line, and each visible option. It then waits for a key
        /// so the text stays on screen. ReadKey throws when input is redirected, and the empty
        /// catch lets Usage return normally in that case.
        /// </summary>
        public void Usage(string message = "")
        {
            Console.WriteLine(message);
            Console.WriteLine();
            Console.WriteLine("Usage: {0}", Summary);
            Console.WriteLine();

            string desc;
            foreach(var arg in expectedArgs)
            {
                desc = arg.Value.GetUsage();
                if(!string.IsNullOrEmpty(desc))
                    Console.WriteLine(desc);
            }

            try
            {
                Console.ReadKey();
            }
            catch
            { }
        }

        /// <summary>
        /// Dictionary.Add throws if the same name is registered twice.
        /// </summary>
        public void AddOption(string name, string description, bool required = false, int numberOfArgs = 0, bool captureAll = false, bool hideUsage = false)
        {
            if(parsed)
                throw new Exception("Cannot add options after args have been parsed");

            var op = new Option(name, description, required, numberOfArgs, captureAll, hideUsage);
            this.expectedArgs.Add(name, op);
        }

        public List<string> GetOptionArgs(string key)
        {
            if(this.parsedArgs.ContainsKey(key))
                return this.parsedArgs[key];
            else
                throw new Exception("The option does not exist for the specified key");
        }

        /// <summary>
        /// Returns only the first value. An option that was given but took no values (NumArgs 0)
        /// counts as missing here and throws, although OptionExists reports it as present.
        /// </summary>
        public string GetOptionArg(string key)
        {
            if(this.parsedArgs.ContainsKey(key) && this.parsedArgs[key].Any())
                return this.parsedArgs[key].FirstOrDefault();
            else
                throw new Exception("The option does not exist for the specified key");
        }

        public bool OptionExists(string key)
        {
            return this.parsedArgs.ContainsKey(key);
        }

        private void CheckIfParsed()
        {
            if(!parsed)
                throw new Exception("Parse() must be called before retrieving options");
        }

        /// <summary>
        /// Every token must be a registered option name, and values are only taken right after one.
        /// With "-f" (NumArgs 1) and "-v" (CaptureAll), the input "-f a -v x y" yields -f:[a] and
        /// -v:[x, y]. A stray token, a missing value, or a missing required option prints usage and
        /// returns false.
        /// </summary>
        public bool Parse()
        {
            var i = 0;
            while(i < args.Length)
            {
                if(expectedArgs.ContainsKey(args[i]))
                {
                    var curExpArg = this.expectedArgs[args[i]];
                    var curArgs = new List<string>();
                    i++; //go to next arg
                    if(curExpArg.CaptureAll)
                    {
                        // A capture-all option stops at the next registered option name or at the
                        // end of the array, so it may legitimately capture nothing.
                        while(i < args.Length && !this.expectedArgs.ContainsKey(args[i]))
                        {
                            curArgs.Add(args[i]);
                            i++;
                        }
                    }
                    else
                    {
                        for(var j = 0; j < curExpArg.NumArgs; j++)
                        {
                            // A fixed-count option fails if the array ends early or an option name
                            // appears where a value was expected. For example, "-f -v" with -f
                            // needing one value fails here.
                            if(i < args.Length && !this.expectedArgs.ContainsKey(args[i]))
                            {
                                curArgs.Add(args[i]);
                                i++;
                            }
                            else
                            {
                                this.Usage("Incorrect number of arguments given");
                                return false;
                            }
                        }
                    }
                    // Dictionary.Add throws ArgumentException if the same option appears twice on
                    // the command line.
                    this.parsedArgs.Add(curExpArg.Name, curArgs);
                }
                else
                {
                    this.Usage("Unkown option given");
                    return false;
                }
            }

            if(!RequiredOptionsGiven())
            {
                this.Usage("Required options not given");
                return false;
            }

            this.parsed = true;
            return true;
        }

        /// <summary>
        /// An option counts as given if it appeared at all, even with an empty value list.
        /// </summary>
        private bool RequiredOptionsGiven()
        {
            foreach(var option in this.expectedArgs)
                if(option.Value.Required && !parsedArgs.ContainsKey(option.Key))
                    return false;

            return true;
        }
    }
}
