/*
 * Pairs a device display name with its 端口类型 and derives the COM port name from that display name.
 */
using System;

using System.Text.RegularExpressions;

namespace our_r_er1_make
{
    public class SerialName
    {
        public SerialName(string name, 端口类型 type)
        {
            this.Name = name;
            this.Type = type;
        }

        public string Name { get; private set; }
        public 端口类型 Type { get; private set; }

        public string Port
        {
            get
            {
                // For "USB 串行设备 (COM7)" this gives "COM7"; without a match it returns an empty
                // string.
                Match m = Regex.Match(this.Name, "COM[0-9]{1,3}");
                return m.Groups[0].Value;
            }
        }


        public override string ToString()
        {
            return Name;
        }

    }

}
