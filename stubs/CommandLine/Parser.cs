// Stand-in for the outside command-line parser library (namespace CommandLine) that SAConv calls
// and no registry serves: only the members that SAConv uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace CommandLine
{
    /// <summary>
    /// Marks a property filled from "-x value" (its short letter) or "--Name value"; a bool
    /// property is a switch that takes no value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        public OptionAttribute(string description, char shortName = '\0')
        {
            Description = description;
            ShortName = shortName;
        }

        /// <summary>
        /// Shown in the usage.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// The letter of the short form, or '\0' where there is none.
        /// </summary>
        public char ShortName { get; }

        /// <summary>
        /// A regular expression written between slashes, "/.../", that the value must match.
        /// </summary>
        public string ValidationExpression { get; set; }
    }

    /// <summary>
    /// Marks a property filled by a positional argument, in the order the properties are declared.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UnnamedOptionAttribute : Attribute
    {
        public UnnamedOptionAttribute(string description, bool required = true)
        {
            Description = description;
            Required = required;
        }

        /// <summary>
        /// Shown in the usage.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Whether parsing fails when the argument is missing.
        /// </summary>
        public bool Required { get; }
    }

    /// <summary>
    /// Fills an options class from its attributes and builds its usage text.
    /// </summary>
    public static class Parser
    {
        /// <summary>
        /// The name of the running program, without folder or extension.
        /// </summary>
        public static string ApplicationName => Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]);

        /// <summary>
        /// True for no arguments, or for a help switch as the first argument.
        /// </summary>
        public static bool IsUsageRequested(string[] args)
        {
            return args.Length == 0 || new[] { "-h", "--help", "-?", "/?" }.Contains(args[0]);
        }

        /// <summary>
        /// The usage of T: its arguments and options with their descriptions, then T's description.
        /// </summary>
        public static string GetUsageString<T>()
        {
            var unnamed = Properties<UnnamedOptionAttribute>(typeof(T));
            var sb = new StringBuilder("Usage: " + ApplicationName);

            foreach (var (property, attribute) in unnamed)
                sb.Append(attribute.Required ? $" <{property.Name}>" : $" [<{property.Name}>]");

            sb.AppendLine(" [options]").AppendLine();

            foreach (var (property, attribute) in unnamed)
                AppendOption(sb, $"<{property.Name}>", attribute.Description);

            sb.AppendLine();

            foreach (var (property, attribute) in Properties<OptionAttribute>(typeof(T)))
                AppendOption(sb, (attribute.ShortName == '\0' ? "" : $"-{attribute.ShortName}, ") + "--" + property.Name, attribute.Description);

            var description = typeof(T).GetCustomAttribute<DescriptionAttribute>();

            if (description != null)
                sb.AppendLine(description.Description.Replace("\n", Environment.NewLine));

            return sb.ToString();
        }

        /// <summary>
        /// A new T filled from args, or null after one line naming the fault on standard error.
        /// </summary>
        public static T Parse<T>(string[] args, string applicationName) where T : class, new()
        {
            var result = new T();
            var unnamed = Properties<UnnamedOptionAttribute>(typeof(T));
            var named = Properties<OptionAttribute>(typeof(T));
            var filled = 0;

            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];

                if (!arg.StartsWith("-"))
                {
                    if (filled == unnamed.Count)
                        return Fail<T>(applicationName, $"unexpected argument '{arg}'");

                    unnamed[filled++].Property.SetValue(result, arg);
                    continue;
                }

                var (property, attribute) = named.FirstOrDefault(o => arg.StartsWith("--")
                    ? string.Equals(arg.Substring(2), o.Property.Name, StringComparison.OrdinalIgnoreCase)
                    : arg.Length == 2 && arg[1] == o.Attribute.ShortName);

                if (property == null)
                    return Fail<T>(applicationName, $"unknown option '{arg}'");

                if (property.PropertyType == typeof(bool))
                {
                    property.SetValue(result, true);
                    continue;
                }

                if (++i == args.Length)
                    return Fail<T>(applicationName, $"option '{arg}' needs a value");

                var value = args[i];

                if (attribute.ValidationExpression != null && !Regex.IsMatch(value, attribute.ValidationExpression.Trim('/')))
                    return Fail<T>(applicationName, $"invalid value '{value}' for option '{arg}'");

                // Values of other types than string are made by the type's constructor taking the text.
                property.SetValue(result, property.PropertyType == typeof(string) ? value : Activator.CreateInstance(property.PropertyType, value));
            }

            var missing = unnamed.Skip(filled).FirstOrDefault(o => o.Attribute.Required);

            if (missing.Property != null)
                return Fail<T>(applicationName, $"missing argument <{missing.Property.Name}>");

            return result;
        }

        private static List<(PropertyInfo Property, TAttribute Attribute)> Properties<TAttribute>(Type type) where TAttribute : Attribute
        {
            // Metadata order is declaration order, which gives the positions of unnamed arguments.
            return type.GetProperties()
                .OrderBy(p => p.MetadataToken)
                .Select(p => (p, p.GetCustomAttribute<TAttribute>()))
                .Where(o => o.Item2 != null)
                .ToList();
        }

        private static void AppendOption(StringBuilder sb, string name, string description)
        {
            sb.Append("  ").Append(name.PadRight(16)).AppendLine(description.Replace("\n", Environment.NewLine + new string(' ', 18)));
        }

        private static T Fail<T>(string applicationName, string message) where T : class
        {
            Console.Error.WriteLine($"{applicationName}: {message}");
            return null;
        }
    }
}
