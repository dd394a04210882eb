// Stand-in for Spire.Presentation.Presentation (Spire.Presentation library): a presentation of slides that is
// saved as .pptx through DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Spire.Presentation
{
    /// <summary>The file format <see cref="Presentation.SaveToFile"/> writes.</summary>
    public enum FileFormat
    {
        /// <summary>The Open XML presentation format (.pptx).</summary>
        Pptx2013
    }

    /// <summary>The slide size presets.</summary>
    public enum SlideSizeType
    {
        /// <summary>On-screen show, 4:3 (720 × 540 points).</summary>
        Screen4x3,

        /// <summary>On-screen show, 16:9 (720 × 405 points).</summary>
        Screen16x9
    }

    /// <summary>
    /// The size of the presentation's slides.
    /// </summary>
    public class SlideSize
    {
        private SlideSizeType _type;

        /// <summary>The size preset; setting it sets <see cref="Size"/>.</summary>
        public SlideSizeType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                Size = value == SlideSizeType.Screen16x9 ? new SizeF(720f, 405f) : new SizeF(720f, 540f);
            }
        }

        /// <summary>The slide size in points.</summary>
        public SizeF Size { get; private set; } = new SizeF(720f, 540f);
    }

    /// <summary>
    /// A presentation. A new presentation holds one empty slide.
    /// </summary>
    public class Presentation
    {
        public Presentation()
        {
            Slides.Append();
        }

        /// <summary>The slide size.</summary>
        public SlideSize SlideSize { get; } = new SlideSize();

        /// <summary>The slides.</summary>
        public SlideCollection Slides { get; } = new SlideCollection();

        /// <summary>
        /// Saves the presentation to a file.
        /// </summary>
        public void SaveToFile(string file, FileFormat fileFormat)
        {
            if (fileFormat != FileFormat.Pptx2013)
                throw new NotSupportedException("Only the .pptx format can be written.");
            PptxWriter.Write(this, file);
        }
    }

    /// <summary>
    /// The slides of a presentation.
    /// </summary>
    public class SlideCollection
    {
        private readonly List<ISlide> _slides = new List<ISlide>();

        /// <summary>The slide at the index.</summary>
        public ISlide this[int index]
        {
            get { return _slides[index]; }
        }

        internal IEnumerable<ISlide> All
        {
            get { return _slides; }
        }

        /// <summary>
        /// Adds an empty slide at the end.
        /// </summary>
        public ISlide Append()
        {
            var slide = new Slide();
            _slides.Add(slide);
            return slide;
        }
    }

    /// <summary>
    /// A slide.
    /// </summary>
    public interface ISlide
    {
        /// <summary>The shapes on the slide.</summary>
        ShapeCollection Shapes { get; }
    }

    internal class Slide : ISlide
    {
        public ShapeCollection Shapes { get; } = new ShapeCollection();
    }
}
