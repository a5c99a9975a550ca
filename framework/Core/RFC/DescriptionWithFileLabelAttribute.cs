using System;
using System.ComponentModel;

namespace RFC
{
    /// <summary>An enum member's display text and the label that stands for it in files.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DescriptionWithFileLabelAttribute : DescriptionAttribute
    {
        public string FileLabel { get; }

        public DescriptionWithFileLabelAttribute(string description, string fileLabel) : base(description)
        {
            FileLabel = fileLabel;
        }
    }
}
