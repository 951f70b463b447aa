// Stand-in for GnssTool.NMEA (not served): the parsed NMEA sentences ($ parametric sentences and ! encapsulation groups).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GnssTool.NMEA.Sentences
{
    public interface IApprovedSentenceFields
    {
        string Formatter { get; }
    }

    public abstract class Sentence
    {
        private readonly string _text;

        internal Sentence(string text)
        {
            _text = text;
        }

        // The original line(s).
        public override string ToString()
        {
            return _text;
        }

        // "$GPRMC,a,b*hh" -> address "GPRMC", fields { "a", "b" } (start char and checksum removed).
        internal static string[] Split(string line, out string address)
        {
            if (line == null || line.Length < 2 || (line[0] != '$' && line[0] != '!'))
                throw new FormatException("Not an NMEA sentence: " + line);
            int star = line.LastIndexOf('*');
            string body = star > 0 ? line.Substring(1, star - 1) : line.Substring(1);
            string[] parts = body.Split(',');
            address = parts[0];
            if (address.Length < 3)
                throw new FormatException("Bad NMEA address: " + line);
            return parts.Skip(1).ToArray();
        }
    }

    // $ttFFF,field,field,...*hh
    public class ParametricSentence : Sentence, IApprovedSentenceFields
    {
        private readonly string _formatter;
        private readonly string[] _fields;

        public ParametricSentence(string line)
            : base(line)
        {
            string address;
            _fields = Split(line, out address);
            // Proprietary sentences ($Pmmm...) have the talker "P"; others a 2-letter talker.
            int talkerLength = address[0] == 'P' ? 1 : 2;
            _formatter = address.Substring(talkerLength);
        }

        public string Formatter
        {
            get { return _formatter; }
        }

        public string[] Fields
        {
            get { return _fields; }
        }
    }

    // All fragments of one !ttFFF,total,number,seqId,channel,payload,fill*hh message.
    public class EncapsulationGroup : Sentence, IApprovedSentenceFields
    {
        private readonly string _formatter;

        public EncapsulationGroup(IEnumerable<string> fragments)
            : this((fragments ?? new string[0]).ToArray())
        {
        }

        private EncapsulationGroup(string[] fragments)
            : base(string.Join("\r\n", fragments))
        {
            if (fragments.Length == 0)
                throw new ArgumentException("No fragment.", "fragments");
            string address = null;
            foreach (string f in fragments)
            {
                string a;
                string[] fields = Split(f, out a);
                if (address == null)
                    address = a;
                if (fields.Length < 5)
                    throw new FormatException("Bad encapsulation fragment: " + f);
            }
            _formatter = address.Substring(2);
        }

        public string Formatter
        {
            get { return _formatter; }
        }
    }
}
