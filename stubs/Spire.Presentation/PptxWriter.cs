// Part of the stand-in for Spire.Presentation (Spire.Presentation library): writes a presentation as .pptx through
// DocumentFormat.OpenXml, with a blank slide master, layout and theme, and the slides' shapes, tables and charts.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Spire.Presentation.Charts;

namespace Spire.Presentation
{
    /// <summary>
    /// Writes a <see cref="Presentation"/> as a .pptx package.
    /// </summary>
    internal static class PptxWriter
    {
        private const string Namespaces =
            " xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"" +
            " xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"" +
            " xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"";

        private const string ChartNamespace = "http://schemas.openxmlformats.org/drawingml/2006/chart";

        private const string EmptyTree =
            "<p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr>" +
            "<p:grpSpPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"0\" cy=\"0\"/><a:chOff x=\"0\" y=\"0\"/><a:chExt cx=\"0\" cy=\"0\"/></a:xfrm></p:grpSpPr>";

        internal static void Write(Presentation presentation, string file)
        {
            using (var document = PresentationDocument.Create(file, PresentationDocumentType.Presentation))
            {
                var presentationPart = document.AddPresentationPart();
                // The package gets one slide master with one blank layout that has no
                // placeholders, and every slide uses that layout. In this stub that is all a new
                // presentation has, unlike Spire.Presentation, whose new presentations come with a
                // master carrying a set of layouts and their placeholders.
                var masterPart = presentationPart.AddNewPart<SlideMasterPart>("rIdMaster");
                var layoutPart = masterPart.AddNewPart<SlideLayoutPart>("rIdLayout");
                layoutPart.AddPart(masterPart);
                var themePart = masterPart.AddNewPart<ThemePart>("rIdTheme");
                presentationPart.AddPart(themePart, "rIdTheme");
                Feed(themePart, ThemeXml);
                Feed(masterPart,
                    "<p:sldMaster" + Namespaces + "><p:cSld><p:spTree>" + EmptyTree + "</p:spTree></p:cSld>" +
                    "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\"" +
                    " accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>" +
                    "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rIdLayout\"/></p:sldLayoutIdLst></p:sldMaster>");
                Feed(layoutPart,
                    "<p:sldLayout" + Namespaces + " type=\"blank\" preserve=\"1\"><p:cSld name=\"Blank\"><p:spTree>" + EmptyTree +
                    "</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>");

                var slideIds = new StringBuilder();
                int slideNumber = 0;
                foreach (var slide in presentation.Slides.All)
                {
                    slideNumber++;
                    string relationshipId = "rIdSlide" + slideNumber;
                    var slidePart = presentationPart.AddNewPart<SlidePart>(relationshipId);
                    slidePart.AddPart(layoutPart);
                    Feed(slidePart, SlideXml(slide, slidePart));
                    slideIds.Append("<p:sldId id=\"").Append(255 + slideNumber).Append("\" r:id=\"").Append(relationshipId).Append("\"/>");
                }

                var size = presentation.SlideSize.Size;
                Feed(presentationPart,
                    "<p:presentation" + Namespaces + " saveSubsetFonts=\"1\">" +
                    "<p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rIdMaster\"/></p:sldMasterIdLst>" +
                    "<p:sldIdLst>" + slideIds + "</p:sldIdLst>" +
                    "<p:sldSz cx=\"" + Emu(size.Width) + "\" cy=\"" + Emu(size.Height) + "\"/>" +
                    "<p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>");
            }
        }

        private static void Feed(OpenXmlPart part, string xml)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml)))
                part.FeedData(stream);
        }

        private static string SlideXml(ISlide slide, SlidePart slidePart)
        {
            var xml = new StringBuilder();
            xml.Append("<p:sld").Append(Namespaces).Append("><p:cSld><p:spTree>").Append(EmptyTree);
            int id = 2, chartNumber = 0;
            foreach (var shape in slide.Shapes.All)
            {
                switch (shape)
                {
                    case AutoShape autoShape:
                        AppendAutoShape(xml, autoShape, id);
                        break;
                    case Table table:
                        AppendTable(xml, table, id);
                        break;
                    case Chart chart:
                        string relationshipId = "rIdChart" + (++chartNumber);
                        var chartPart = slidePart.AddNewPart<ChartPart>(relationshipId);
                        Feed(chartPart, ChartXml(chart));
                        AppendChartFrame(xml, chart, id, relationshipId);
                        break;
                }
                id++;
            }
            xml.Append("</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>");
            return xml.ToString();
        }

        private static void AppendAutoShape(StringBuilder xml, AutoShape shape, int id)
        {
            xml.Append("<p:sp><p:nvSpPr><p:cNvPr id=\"").Append(id).Append("\" name=\"Rectangle ").Append(id).Append("\"/><p:cNvSpPr/><p:nvPr/></p:nvSpPr>");
            xml.Append("<p:spPr>").Append(Transform("a:xfrm", shape.Frame)).Append("<a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom>");
            xml.Append(FillXml(shape.Fill));
            var line = shape.ShapeStyle.LineColor.Color;
            xml.Append(line.A == 0 ? "<a:ln><a:noFill/></a:ln>" : "<a:ln><a:solidFill>" + ColorXml(line) + "</a:solidFill></a:ln>");
            xml.Append("</p:spPr><p:txBody>");
            xml.Append("<a:bodyPr wrap=\"square\" anchor=\"").Append(Anchor(shape.TextFrame.AnchoringType)).Append("\">");
            xml.Append(shape.TextFrame.AutofitType == TextAutofitType.Shape ? "<a:spAutoFit/>" : string.Empty).Append("</a:bodyPr><a:lstStyle/>");
            AppendParagraphs(xml, shape.TextFrame);
            xml.Append("</p:txBody></p:sp>");
        }

        private static void AppendTable(StringBuilder xml, Table table, int id)
        {
            xml.Append("<p:graphicFrame><p:nvGraphicFramePr><p:cNvPr id=\"").Append(id).Append("\" name=\"Table ").Append(id).Append("\"/>");
            xml.Append("<p:cNvGraphicFramePr><a:graphicFrameLocks noGrp=\"1\"/></p:cNvGraphicFramePr><p:nvPr/></p:nvGraphicFramePr>");
            xml.Append(Transform("p:xfrm", table.Frame));
            xml.Append("<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/table\"><a:tbl>");
            xml.Append(table.StylePreset == TableStylePreset.None ? "<a:tblPr firstRow=\"0\" bandRow=\"0\"/>" : "<a:tblPr firstRow=\"1\" bandRow=\"1\"/>");
            xml.Append("<a:tblGrid>");
            foreach (double width in table.ColumnWidths)
                xml.Append("<a:gridCol w=\"").Append(Emu(width)).Append("\"/>");
            xml.Append("</a:tblGrid>");
            for (int r = 0; r < table.RowHeights.Length; r++)
            {
                xml.Append("<a:tr h=\"").Append(Emu(table.RowHeights[r])).Append("\">");
                for (int c = 0; c < table.ColumnWidths.Length; c++)
                {
                    var frame = table[c, r].TextFrame;
                    xml.Append("<a:tc><a:txBody><a:bodyPr/><a:lstStyle/>");
                    AppendParagraphs(xml, frame);
                    xml.Append("</a:txBody><a:tcPr anchor=\"").Append(Anchor(frame.AnchoringType)).Append("\"/></a:tc>");
                }
                xml.Append("</a:tr>");
            }
            xml.Append("</a:tbl></a:graphicData></a:graphic></p:graphicFrame>");
        }

        private static void AppendChartFrame(StringBuilder xml, Chart chart, int id, string relationshipId)
        {
            xml.Append("<p:graphicFrame><p:nvGraphicFramePr><p:cNvPr id=\"").Append(id).Append("\" name=\"Chart ").Append(id).Append("\"/>");
            xml.Append("<p:cNvGraphicFramePr/><p:nvPr/></p:nvGraphicFramePr>").Append(Transform("p:xfrm", chart.Frame));
            xml.Append("<a:graphic><a:graphicData uri=\"").Append(ChartNamespace).Append("\">");
            xml.Append("<c:chart xmlns:c=\"").Append(ChartNamespace).Append("\" r:id=\"").Append(relationshipId).Append("\"/>");
            xml.Append("</a:graphicData></a:graphic></p:graphicFrame>");
        }

        private static void AppendParagraphs(StringBuilder xml, TextFrame frame)
        {
            foreach (var paragraph in frame.Paragraphs.All)
            {
                xml.Append("<a:p><a:pPr");
                if (paragraph.BulletType == TextBulletType.Numbered)
                    xml.Append(" marL=\"457200\" indent=\"-457200\"");
                if (paragraph.Alignment != TextAlignmentType.None)
                    xml.Append(" algn=\"").Append(paragraph.Alignment == TextAlignmentType.Left ? "l" : paragraph.Alignment == TextAlignmentType.Center ? "ctr" : "r").Append("\"");
                xml.Append(">");
                if (paragraph.BulletType == TextBulletType.Numbered)
                    xml.Append("<a:buFont typeface=\"+mj-lt\"/><a:buAutoNum type=\"arabicPeriod\"/>");
                else
                    xml.Append("<a:buNone/>");
                xml.Append("</a:pPr>");
                string runProperties = RunPropertiesXml(paragraph.FirstTextRange);
                if (paragraph.Text.Length > 0)
                    xml.Append("<a:r><a:rPr lang=\"en-US\" dirty=\"0\"").Append(runProperties).Append("</a:rPr><a:t>").Append(Escape(paragraph.Text)).Append("</a:t></a:r>");
                xml.Append("<a:endParaRPr lang=\"en-US\" dirty=\"0\"").Append(runProperties).Append("</a:endParaRPr></a:p>");
            }
        }

        // The attributes and children of a run's properties, from after the element name's fixed attributes.
        private static string RunPropertiesXml(TextRange range)
        {
            string size = float.IsNaN(range.FontHeight) ? string.Empty : " sz=\"" + ((int)Math.Round(range.FontHeight * 100)).ToString(CultureInfo.InvariantCulture) + "\"";
            return size + ">" + FillXml(range.Fill);
        }

        private static string ChartXml(Chart chart)
        {
            var xml = new StringBuilder();
            xml.Append("<c:chartSpace xmlns:c=\"").Append(ChartNamespace).Append("\"")
               .Append(" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"")
               .Append(" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">");
            xml.Append("<c:chart><c:autoTitleDeleted val=\"1\"/><c:plotArea><c:layout/><c:barChart><c:barDir val=\"col\"/>");
            xml.Append("<c:grouping val=\"clustered\"/><c:varyColors val=\"0\"/>");
            // Categories and values go into the chart part as literal lists (strLit and numLit)
            // copied from the data sheet cells, and no workbook is embedded. In this stub the
            // chart's data sheet is therefore not saved with the file, unlike Spire.Presentation,
            // which stores a chart's data as an embedded workbook that the series refer to.
            var categories = chart.Categories.CategoryLabels?.Cells.Select(c => c.Text).ToList();
            for (int i = 0; i < chart.Series.All.Count; i++)
            {
                var series = chart.Series.All[i];
                xml.Append("<c:ser><c:idx val=\"").Append(i).Append("\"/><c:order val=\"").Append(i).Append("\"/>");
                xml.Append("<c:tx><c:v>").Append(Escape(series.Name.Text ?? string.Empty)).Append("</c:v></c:tx>");
                string fill = FillXml(series.Fill);
                if (fill.Length > 0)
                    xml.Append("<c:spPr>").Append(fill).Append("</c:spPr>");
                xml.Append("<c:invertIfNegative val=\"").Append(series.InvertIfNegative ? 1 : 0).Append("\"/>");
                if (series.DataLabels.All.Count > 0)
                {
                    xml.Append("<c:dLbls>");
                    for (int k = 0; k < series.DataLabels.All.Count; k++)
                    {
                        var label = series.DataLabels.All[k];
                        xml.Append("<c:dLbl><c:idx val=\"").Append(k).Append("\"/>");
                        if (label.Position == ChartDataLabelPosition.OutsideEnd)
                            xml.Append("<c:dLblPos val=\"outEnd\"/>");
                        xml.Append(ShowFlags(label.LabelValueVisible)).Append("</c:dLbl>");
                    }
                    xml.Append(ShowFlags(false)).Append("</c:dLbls>");
                }
                if (categories != null)
                {
                    xml.Append("<c:cat><c:strLit><c:ptCount val=\"").Append(categories.Count).Append("\"/>");
                    for (int k = 0; k < categories.Count; k++)
                        xml.Append("<c:pt idx=\"").Append(k).Append("\"><c:v>").Append(Escape(categories[k] ?? string.Empty)).Append("</c:v></c:pt>");
                    xml.Append("</c:strLit></c:cat>");
                }
                var values = series.Values?.Cells.Select(c => c.Value).ToList() ?? new System.Collections.Generic.List<object>();
                xml.Append("<c:val><c:numLit><c:formatCode>General</c:formatCode><c:ptCount val=\"").Append(values.Count).Append("\"/>");
                for (int k = 0; k < values.Count; k++)
                {
                    if (values[k] == null)
                        continue;
                    double value = Convert.ToDouble(values[k], CultureInfo.InvariantCulture);
                    xml.Append("<c:pt idx=\"").Append(k).Append("\"><c:v>").Append(value.ToString("R", CultureInfo.InvariantCulture)).Append("</c:v></c:pt>");
                }
                xml.Append("</c:numLit></c:val></c:ser>");
            }
            xml.Append("<c:gapWidth val=\"150\"/><c:axId val=\"1001\"/><c:axId val=\"1002\"/></c:barChart>");
            xml.Append("<c:catAx><c:axId val=\"1001\"/><c:scaling><c:orientation val=\"minMax\"/></c:scaling><c:delete val=\"0\"/>");
            xml.Append("<c:axPos val=\"b\"/><c:majorTickMark val=\"out\"/><c:minorTickMark val=\"none\"/>");
            xml.Append("<c:tickLblPos val=\"").Append(chart.PrimaryCategoryAxis.TickLabelPosition == TickLabelPositionType.Low ? "low" : "nextTo").Append("\"/>");
            xml.Append("<c:crossAx val=\"1002\"/><c:crosses val=\"autoZero\"/><c:auto val=\"1\"/><c:lblAlgn val=\"ctr\"/><c:lblOffset val=\"100\"/><c:noMultiLvlLbl val=\"0\"/></c:catAx>");
            xml.Append("<c:valAx><c:axId val=\"1002\"/><c:scaling><c:orientation val=\"minMax\"/></c:scaling><c:delete val=\"0\"/>");
            xml.Append("<c:axPos val=\"l\"/><c:majorGridlines/><c:numFmt formatCode=\"General\" sourceLinked=\"0\"/><c:majorTickMark val=\"out\"/>");
            xml.Append("<c:minorTickMark val=\"none\"/><c:tickLblPos val=\"nextTo\"/><c:crossAx val=\"1001\"/><c:crosses val=\"autoZero\"/><c:crossBetween val=\"between\"/></c:valAx>");
            xml.Append("</c:plotArea>");
            if (chart.HasLegend)
                xml.Append("<c:legend><c:legendPos val=\"r\"/><c:overlay val=\"0\"/></c:legend>");
            xml.Append("<c:plotVisOnly val=\"1\"/><c:dispBlanksAs val=\"gap\"/></c:chart></c:chartSpace>");
            return xml.ToString();
        }

        private static string ShowFlags(bool showValue)
        {
            return "<c:showLegendKey val=\"0\"/><c:showVal val=\"" + (showValue ? 1 : 0) + "\"/><c:showCatName val=\"0\"/>" +
                   "<c:showSerName val=\"0\"/><c:showPercent val=\"0\"/><c:showBubbleSize val=\"0\"/>";
        }

        private static string FillXml(FillFormat fill)
        {
            switch (fill.FillType)
            {
                case FillFormatType.None:
                    return "<a:noFill/>";
                case FillFormatType.Solid:
                    return "<a:solidFill>" + ColorXml(fill.SolidColor.Color) + "</a:solidFill>";
                default:
                    return string.Empty;
            }
        }

        private static string ColorXml(Color color)
        {
            string rgb = color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
            if (color.A == 255)
                return "<a:srgbClr val=\"" + rgb + "\"/>";
            return "<a:srgbClr val=\"" + rgb + "\"><a:alpha val=\"" + (color.A * 100000 / 255) + "\"/></a:srgbClr>";
        }

        private static string Transform(string element, RectangleF frame)
        {
            return "<" + element + "><a:off x=\"" + Emu(frame.X) + "\" y=\"" + Emu(frame.Y) + "\"/><a:ext cx=\"" + Emu(frame.Width) +
                   "\" cy=\"" + Emu(frame.Height) + "\"/></" + element + ">";
        }

        private static string Anchor(TextAnchorType anchor)
        {
            return anchor == TextAnchorType.Center ? "ctr" : "t";
        }

        // Points to English Metric Units (12700 per point).
        private static string Emu(double points)
        {
            return ((long)Math.Round(points * 12700)).ToString(CultureInfo.InvariantCulture);
        }

        private static string Escape(string text)
        {
            return SecurityElement.Escape(text);
        }

        private const string ThemeXml =
            "<a:theme xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" name=\"Office Theme\"><a:themeElements>" +
            "<a:clrScheme name=\"Office\"><a:dk1><a:sysClr val=\"windowText\" lastClr=\"000000\"/></a:dk1>" +
            "<a:lt1><a:sysClr val=\"window\" lastClr=\"FFFFFF\"/></a:lt1><a:dk2><a:srgbClr val=\"44546A\"/></a:dk2>" +
            "<a:lt2><a:srgbClr val=\"E7E6E6\"/></a:lt2><a:accent1><a:srgbClr val=\"4472C4\"/></a:accent1>" +
            "<a:accent2><a:srgbClr val=\"ED7D31\"/></a:accent2><a:accent3><a:srgbClr val=\"A5A5A5\"/></a:accent3>" +
            "<a:accent4><a:srgbClr val=\"FFC000\"/></a:accent4><a:accent5><a:srgbClr val=\"5B9BD5\"/></a:accent5>" +
            "<a:accent6><a:srgbClr val=\"70AD47\"/></a:accent6><a:hlink><a:srgbClr val=\"0563C1\"/></a:hlink>" +
            "<a:folHlink><a:srgbClr val=\"954F72\"/></a:folHlink></a:clrScheme>" +
            "<a:fontScheme name=\"Office\"><a:majorFont><a:latin typeface=\"Calibri Light\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:majorFont>" +
            "<a:minorFont><a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:minorFont></a:fontScheme>" +
            "<a:fmtScheme name=\"Office\"><a:fillStyleLst>" +
            "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>" +
            "</a:fillStyleLst><a:lnStyleLst>" +
            "<a:ln w=\"6350\"><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:ln><a:ln w=\"12700\"><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:ln><a:ln w=\"19050\"><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:ln>" +
            "</a:lnStyleLst><a:effectStyleLst>" +
            "<a:effectStyle><a:effectLst/></a:effectStyle><a:effectStyle><a:effectLst/></a:effectStyle><a:effectStyle><a:effectLst/></a:effectStyle>" +
            "</a:effectStyleLst><a:bgFillStyleLst>" +
            "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>" +
            "</a:bgFillStyleLst></a:fmtScheme></a:themeElements></a:theme>";
    }
}
