using IndexCommons.Models;
using System.Collections.Generic;
using System.Diagnostics.Metrics;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System;
using System.Windows.Navigation;
using System.Windows.Resources;

namespace Fenvalio
{
    public partial class AboutSettings : UserControl
    {

        /// <summary>
        /// Base font size taken from the loaded settings in the constructor; every Run built by the
        /// license helpers uses it, so it has to be set before the first helper call.
        /// </summary>
        double UseFontSize;

        /// <summary>
        /// The steps must stay in this order: InitializeComponent creates the named text elements,
        /// and UseFontSize is read by every license helper called further down.
        /// </summary>
        public AboutSettings()
        {
            InitializeComponent();
            Settings settings = Settings.Load();
            UseFontSize = settings.FontSize;
            // GetEntryAssembly returns the assembly whose entry point started the process, so the
            // version shown is the application's, not that of whatever assembly holds this control
            // if the two differ.
            Assembly? app = System.Reflection.Assembly.GetEntryAssembly();

            // Only Major, Minor and Build are shown below; the fourth (revision) component is
            // dropped. When the version is null the version text is left unchanged.
            Version? version = app.GetName().Version;

            if (version != null)
            {
                string str = version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString();
                VersionText.Text = string.Format(Fenvalio.Properties.Settings.Settings_Version, str);
            }

            int Year = 2022;
            // Reads a text resource embedded with the application; only its first token is used,
            // as the build date.
            StreamResourceInfo sri = System.Windows.Application.GetResourceStream(new Uri(
                "Resources/BuildDate.txt", UriKind.Relative));

            using (var reader = new System.IO.StreamReader(sri.Stream))
            {
                string str = reader.ReadToEnd().Trim();
                // The date is expected to be the text before the first space, for example a date
                // followed by a time. If the trimmed text has no space, IndexOf returns -1, the
                // check below fails and the year keeps its fallback even when the whole text is a
                // valid date.
                int pos = str.IndexOf(" ");

                if (pos > 0)
                {
                    str = str.Substring(0, pos);

                    // Parsing uses the invariant culture with the exact day.month.four-digit-year
                    // pattern, so the result does not depend on the user's regional settings; any
                    // other layout leaves Year unchanged.
                    if (DateTime.TryParseExact(str, "dd.MM.yyyy",
                        System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.None, out DateTime dateTime))
                    {
                        Year = dateTime.Year;
                    }
                }
            }

            // A build year equal to the starting year shows a single year; any other year produces
            // a range, e.g. a build three years later shows the starting year, a hyphen and the
            // starting year plus three.
            if (Year == 2022)
            {
                Copyright.Text = string.Format(Fenvalio.Properties.Settings.Settings_Copyright, "2022");
            }
            else
            {
                Copyright.Text = string.Format(Fenvalio.Properties.Settings.Settings_Copyright, "2022-" + Year.ToString());
            }

            // Each helper returns a complete block for one component, so the document is just
            // their concatenation; adding a component means one more AddRange call at the position
            // where it should appear.
            FlowDocument document = new FlowDocument();
            document.Blocks.AddRange(GetApache2("LUCENE.net", "Copyright © 2022 The Apache Software Foundation"));
            document.Blocks.AddRange(GetApache2("PDFium", "Copyright 2014 PDFium Authors. All rights reserved"));
            document.Blocks.AddRange(GetApache2("Tesseract", null));
            document.Blocks.AddRange(GetMIT("SharpCompress", "Copyright (c) 2014 Adam Hathcock"));
            document.Blocks.AddRange(GetMSPL("CsvHelper", "© 2009-2021 Josh Close"));
            document.Blocks.AddRange(GetLGPL21("TagLibSharp", "Copyright (C) 2005-2007 Brian Nickel et al."));
            document.Blocks.AddRange(GetApache2("SixLabors ImageSharp", "Copyright (c) Six Labors"));
            document.Blocks.AddRange(GetMPL11("UTF Unknown"));
            document.Blocks.AddRange(GetApache2("ServiceWire", "Copyright (C) Tyler Jensen"));
            document.Blocks.AddRange(GetApache2("Serilog", "Copyright © and maintained by its contributors"));
            document.Blocks.AddRange(GetApache2("Language Detection", "Copyright (c) 2014 Pēteris Ņikiforovs & Nakatani Shuyo"));
            document.Blocks.AddRange(GetApache2("MetadataExtractor", "Copyright 2002-2019 Drew Noakes and contributors / 2014 Imazen LLC"));
            document.Blocks.AddRange(GetMIT("Newtonsoft.Json", "Copyright (c) 2021 James Newton-King"));
            document.Blocks.AddRange(GetSyncfusion("Syncfusion Essential Studio Enterprise Edition", "Copyright © 2001-2022 Syncfusion Inc. All Rights Reserved"));
            document.Blocks.AddRange(GetMIT("Html Agility Pack", "Copyright (c) 2014 - 2017 ZZZ Projects Inc. "));
            document.Blocks.AddRange(GetLGPL30("libmobi", "Copyright (c) 2016 Bartek Fabiszewski", "A modified version is used, the source code can be downloaded from ", "https://source.example/libmobi"));
            document.Blocks.AddRange(GetUnlicense("EpubReader", "Copyright (c) 2015-2022 vers"));
            document.Blocks.AddRange(GetApache2("QPDF", "Copyright (c) 2005-2024 Jay Berkenbilt"));

            // The document is assigned once, after all blocks have been added.
            TextDocument.Document = document;
        }

        /// <summary>
        /// Loads a text file stored under Resources/ as an application resource and returns its
        /// full contents; the relative URI is resolved by WPF against the application's resources.
        /// Disposing the reader also closes the resource stream.
        /// </summary>
        string GetResource(string name)
        {
            StreamResourceInfo sri = System.Windows.Application.GetResourceStream(new Uri(
              "Resources/" + name, UriKind.Relative));

            using (var reader = new System.IO.StreamReader(sri.Stream))
            {
                return reader.ReadToEnd();
            }
        }

        Paragraph[] GetMSPL(string applicationName, string copyrightNotice)
        {
            List<Paragraph> paragraphs = new List<Paragraph>();
            Paragraph paragraph = new Paragraph();
            Run run = new Run(applicationName);
            run.FontFamily = Copyright.FontFamily;
            // Headings are 1.2 times the base size, e.g. a setting of 12 gives 14.4, while all
            // other runs use the base size unchanged.
            run.FontSize = UseFontSize * 1.2;
            run.FontWeight = System.Windows.FontWeights.Bold;
            paragraph.Inlines.Add(run);
            paragraphs.Add(paragraph);

            if (copyrightNotice != null)
            {
                Paragraph paragraph2 = new Paragraph();
                Run run2 = new Run(copyrightNotice);
                run2.FontFamily = Copyright.FontFamily;
                run2.FontSize = UseFontSize;
                paragraph2.Inlines.Add(run2);
                paragraphs.Add(paragraph2);
            }

            Paragraph paragraph3 = new Paragraph();
            Run run3 = new Run("Microsoft Public License (MS-PL)");
            run3.FontFamily = Copyright.FontFamily;
            run3.FontWeight = System.Windows.FontWeights.Bold;
            run3.FontSize = UseFontSize;
            paragraph3.Inlines.Add(run3);
            Run run4 = new Run(GetResource("MSPL.txt"));
            run4.FontFamily = Copyright.FontFamily;
            run4.FontSize = UseFontSize;
            Paragraph paragraph4 = new Paragraph();
            paragraph4.Inlines.Add(run4);
            paragraphs.Add(paragraph3);
            paragraphs.Add(paragraph4);
            // The two empty paragraphs separate this entry from the next one in the combined
            // document.
            paragraphs.Add(new Paragraph());
            paragraphs.Add(new Paragraph());

            return paragraphs.ToArray();
        }

        /// <summary>
        /// Same layout as GetMSPL, with two centered paragraphs between heading and text: the
        /// license title with its version on two lines, and the license address as plain text
        /// rather than a clickable link. A null notice is passed for a component without one.
        /// </summary>
        Paragraph[] GetApache2(string applicationName, string copyrightNotice)
        {
            List<Paragraph> paragraphs = new List<Paragraph>();
            Paragraph paragraph = new Paragraph();
            Run run = new Run(applicationName);
            run.FontFamily = Copyright.FontFamily;
            run.FontSize = UseFontSize * 1.2;
            run.FontWeight = System.Windows.FontWeights.Bold;
            paragraph.Inlines.Add(run);
            paragraphs.Add(paragraph);

            if (copyrightNotice != null)
            {
                Paragraph paragraph2 = new Paragraph();
                Run run2 = new Run(copyrightNotice);
                run2.FontFamily = Copyright.FontFamily;
                run2.FontSize = UseFontSize;
                paragraph2.Inlines.Add(run2);
                paragraphs.Add(paragraph2);
            }

            Paragraph paragraph3 = new Paragraph();
            Run run3 = new Run("Apache License\r\nVersion 2.0, January 2004");
            run3.FontFamily = Copyright.FontFamily;
            run3.FontWeight = System.Windows.FontWeights.Bold;
            run3.FontSize = UseFontSize;
            paragraph3.TextAlignment = System.Windows.TextAlignment.Center;
            paragraph3.Inlines.Add(run3);

            Paragraph paragraph2a = new Paragraph();
            Run run2a = new Run("http://www.apache.org/licenses/");
            run2a.FontFamily = Copyright.FontFamily;
            run2a.FontSize = UseFontSize;
            paragraph2a.TextAlignment = System.Windows.TextAlignment.Center;
            paragraph2a.Inlines.Add(run2a);

            Run run4 = new Run(GetResource("Apache2.txt"));
            run4.FontFamily = Copyright.FontFamily;
            run4.FontSize = UseFontSize;
            Paragraph paragraph4 = new Paragraph();
            paragraph4.Inlines.Add(run4);
            // The paragraphs are appended here, not where they are built, so this sequence alone
            // fixes their display order: title, address, text.
            paragraphs.Add(paragraph3);
            paragraphs.Add(paragraph2a);
            paragraphs.Add(paragraph4);
            paragraphs.Add(new Paragraph());
            paragraphs.Add(new Paragraph());

            return paragraphs.ToArray();
        }

        /// <summary>
        /// Same layout as GetMSPL with the MIT title and MIT.txt; here the title paragraph is added
        /// as soon as it is built.
        /// </summary>
        Paragraph[] GetMIT(string applicationName, string copyrightNotice)
        {
            List<Paragraph> paragraphs = new List<Paragraph>();
            Paragraph paragraph = new Paragraph();
            Run run = new Run(applicationName);
            run.FontFamily = Copyright.FontFamily;
            run.FontSize = UseFontSize * 1.2;
            run.FontWeight = System.Windows.FontWeights.Bold;
            paragraph.Inlines.Add(run);
            paragraphs.Add(paragraph);

            if (copyrightNotice != null)
            {
                Paragraph paragraph2 = new Paragraph();
                Run run2 = new Run(copyrightNotice);
                run2.FontFamily = Copyright.FontFamily;
                run2.FontSize = UseFontSize;
                paragraph2.Inlines.Add(run2);
                paragraphs.Add(paragraph2);
            }

            Paragraph paragraph3 = new Paragraph();
            Run run3 = new Run("The MIT License (MIT)");
            run3.FontFamily = Copyright.FontFamily;
            run3.FontWeight = System.Windows.FontWeights.Bold;
            run3.FontSize = UseFontSize;
            paragraph3.Inlines.Add(run3);
            paragraphs.Add(paragraph3);

            Run run4 = new Run(GetResource("MIT.txt"));
            run4.FontFamily = Copyright.FontFamily;
            run4.FontSize = UseFontSize;
            Paragraph paragraph4 = new Paragraph();
            paragraph4.Inlines.Add(run4);
            paragraphs.Add(paragraph4);
            paragraphs.Add(new Paragraph());
            paragraphs.Add(new Paragraph());

            return paragraphs.ToArray();
        }

        /// <summary>
        /// Same layout as GetMIT, but with a community license title and the text from
        /// Syncfusion.txt.
        /// </summary>
        Paragraph[] GetSyncfusion(string applicationName, string copyrightNotice)
        {
            List<Paragraph> paragraphs = new List<Paragraph>();
            Paragraph paragraph = new Paragraph();
            Run run = new Run(applicationName);
            run.FontFamily = Copyright.FontFamily;
            run.FontSize = UseFontSize * 1.2;
            run.FontWeight = System.Windows.FontWeights.Bold;
            paragraph.Inlines.Add(run);
            paragraphs.Add(paragraph);

            if (copyrightNotice != null)
            {
                Paragraph paragraph2 = new Paragraph();
                Run run2 = new Run(copyrightNotice);
                run2.FontFamily = Copyright.FontFamily;
                run2.FontSize = UseFontSize;
                paragraph2.Inlines.Add(run2);
                paragraphs.Add(paragraph2);
            }

            Paragraph paragraph3 = new Paragraph();
            Run run3 = new Run("Community License");
            run3.FontFamily = Copyright.FontFamily;
            run3.FontWeight = System.Windows.FontWeights.Bold;
            run3.FontSize = UseFontSize;
            paragraph3.Inlines.Add(run3);
            paragraphs.Add(paragraph3);

            Run run4 = new Run(GetResource("Syncfusion.txt"));
            run4.FontFamily = Copyright.FontFamily;
            run4.FontSize = UseFontSize;
            Paragraph paragraph4 = new Paragraph();
            paragraph4.Inlines.Add(run4);
            paragraphs.Add(paragraph4);
            paragraphs.Add(new Paragraph());
            paragraphs.Add(new Paragraph());

            return paragraphs.ToArray();
        }

        Paragraph[] GetLGPL21(string applicationName, string copyrightNotice)
        {
            List<Paragraph> paragraphs = new List<Paragraph>();
            Paragraph paragraph = new Paragraph();
            Run run = new Run(applicationName);
            run.FontFamily = Copyright.FontFamily;
            run.FontSize = UseFontSize * 1.2;
            run.FontWeight = System.Windows.FontWeights.Bold;
            paragraph.Inlines.Add(run);
            paragraphs.Add(paragraph);

            if (copyrightNotice != null)
            {
                Paragraph paragraph2 = new Paragraph();
                Run run2 = new Run(copyrightNotice);
                run2.FontFamily = Copyright.FontFamily;
                run2.FontSize = UseFontSize;
                paragraph2.TextAlignment = System.Windows.TextAlignment.Center;
                paragraph2.Inlines.Add(run2);
                paragraphs.Add(paragraph2);
            }

            Paragraph paragraph3 = new Paragraph();
            Run run3 = new Run("GNU LESSER GENERAL PUBLIC LICENSE");
            run3.FontFamily = Copyright.FontFamily;
            run3.FontWeight = System.Windows.FontWeights.Bold;
            run3.FontSize = UseFontSize;
            paragraph3.Inlines.Add(run3);

            Run run4 = new Run(GetResource("LGPL21.txt"));
            run4.FontFamily = Copyright.FontFamily;
            run4.FontSize = UseFontSize;
            Paragraph paragraph4 = new Paragraph();
            paragraph4.Inlines.Add(run4);
            paragraphs.Add(paragraph3);
            paragraphs.Add(paragraph4);
            paragraphs.Add(new Paragraph());
            paragraphs.Add(new Paragraph());

            return paragraphs.ToArray();
        }

        Paragraph[] GetLGPL30(string applicationName, string copyrightNotice, string modified, string link)
        {
            List<Paragraph> paragraphs = new List<Paragraph>();
            Paragraph paragraph = new Paragraph();
            Run run = new Run(applicationName);
            run.FontFamily = Copyright.FontFamily;
            run.FontSize = UseFontSize * 1.2;
            run.FontWeight = System.Windows.FontWeights.Bold;
            paragraph.Inlines.Add(run);
            paragraphs.Add(paragraph);

            if (copyrightNotice != null)
            {
                Paragraph paragraph2 = new Paragraph();
                Run run2 = new Run(copyrightNotice);
                run2.FontFamily = Copyright.FontFamily;
                run2.FontSize = UseFontSize;
                paragraph2.TextAlignment = System.Windows.TextAlignment.Center;
                paragraph2.Inlines.Add(run2);
                paragraphs.Add(paragraph2);
            }

            // The modification paragraph depends only on modified being non-null; link is then
            // needed as well, and it must be an absolute URI, since new Uri on a relative string
            // throws UriFormatException and that exception would escape the constructor.
            if (modified != null)
            {
                Paragraph paragraph2 = new Paragraph();
                Run run2 = new Run(modified);
                run2.FontFamily = Copyright.FontFamily;
                run2.FontSize = UseFontSize;
                // The link text and its target are the same string; the Hyperlink is styled
                // explicitly because it wraps its own inner Run.
                Hyperlink url = new Hyperlink(new Run(link));
                url.FontFamily = Copyright.FontFamily;
                url.FontSize = UseFontSize;
                url.NavigateUri = new Uri(link);
                // Clicking raises RequestNavigate, which Url_RequestNavigate handles by starting
                // an external process.
                url.RequestNavigate += Url_RequestNavigate;
                paragraph2.TextAlignment = System.Windows.TextAlignment.Center;
                paragraph2.Inlines.Add(run2);
                paragraph2.Inlines.Add(url);
                paragraphs.Add(paragraph2);
            }

            Paragraph paragraph3 = new Paragraph();
            Run run3 = new Run("GNU LESSER GENERAL PUBLIC LICENSE");
            run3.FontFamily = Copyright.FontFamily;
            run3.FontWeight = System.Windows.FontWeights.Bold;
            run3.FontSize = UseFontSize;
            paragraph3.Inlines.Add(run3);

            Run run4 = new Run(GetResource("lgpl30.txt"));
            run4.FontFamily = Copyright.FontFamily;
            run4.FontSize = UseFontSize;
            Paragraph paragraph4 = new Paragraph();
            paragraph4.Inlines.Add(run4);
            paragraphs.Add(paragraph3);
            paragraphs.Add(paragraph4);
            paragraphs.Add(new Paragraph());
            paragraphs.Add(new Paragraph());

            return paragraphs.ToArray();
        }

        /// <summary>
        /// Opens the hyperlink's absolute URI with the operating system's default handler.
        /// </summary>
        private void Url_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // UseShellExecute must be true so the URL is passed to the shell rather than treated
            // as an executable path; on .NET Core and later its default is false.
            var ps = new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true };
            Process.Start(ps);

            // Marking the event handled stops further routing of the navigation request.
            e.Handled = true;
        }

        Paragraph[] GetUnlicense(string applicationName, string copyrightNotice)
        {
            List<Paragraph> paragraphs = new List<Paragraph>();
            Paragraph paragraph = new Paragraph();
            Run run = new Run(applicationName);
            run.FontFamily = Copyright.FontFamily;
            run.FontSize = UseFontSize * 1.2;
            run.FontWeight = System.Windows.FontWeights.Bold;
            paragraph.Inlines.Add(run);
            paragraphs.Add(paragraph);

            if (copyrightNotice != null)
            {
                Paragraph paragraph2 = new Paragraph();
                Run run2 = new Run(copyrightNotice);
                run2.FontFamily = Copyright.FontFamily;
                run2.FontSize = UseFontSize;
                paragraph2.TextAlignment = System.Windows.TextAlignment.Center;
                paragraph2.Inlines.Add(run2);
                paragraphs.Add(paragraph2);
            }

            Paragraph paragraph3 = new Paragraph();
            Run run3 = new Run("The Unlicense");
            run3.FontFamily = Copyright.FontFamily;
            run3.FontWeight = System.Windows.FontWeights.Bold;
            run3.FontSize = UseFontSize;
            paragraph3.Inlines.Add(run3);

            Run run4 = new Run(GetResource("unlicense.txt"));
            run4.FontFamily = Copyright.FontFamily;
            run4.FontSize = UseFontSize;
            Paragraph paragraph4 = new Paragraph();
            paragraph4.Inlines.Add(run4);
            paragraphs.Add(paragraph3);
            paragraphs.Add(paragraph4);
            paragraphs.Add(new Paragraph());
            paragraphs.Add(new Paragraph());

            return paragraphs.ToArray();
        }

        Paragraph[] GetMPL11(string applicationName)
        {
            List<Paragraph> paragraphs = new List<Paragraph>();
            Paragraph paragraph = new Paragraph();
            Run run = new Run(applicationName);
            run.FontFamily = Copyright.FontFamily;
            run.FontSize = UseFontSize * 1.2;
            run.FontWeight = System.Windows.FontWeights.Bold;
            paragraph.Inlines.Add(run);

            Paragraph paragraph2 = new Paragraph();
            Run run2 = new Run("MOZILLA PUBLIC LICENSE\r\nVersion 1.1");
            run2.FontFamily = Copyright.FontFamily;
            run2.FontWeight = System.Windows.FontWeights.Bold;
            run2.FontSize = UseFontSize;
            paragraph2.Inlines.Add(run2);
            paragraph2.TextAlignment = System.Windows.TextAlignment.Center;

            Run run3 = new Run(GetResource("MPL11.txt"));
            run3.FontFamily = Copyright.FontFamily;
            run3.FontSize = UseFontSize;
            Paragraph paragraph3 = new Paragraph();
            paragraph3.Inlines.Add(run3);

            // All five paragraphs are added here in display order, after each has been built.
            paragraphs.Add(paragraph);
            paragraphs.Add(paragraph2);
            paragraphs.Add(paragraph3);
            paragraphs.Add(new Paragraph());
            paragraphs.Add(new Paragraph());

            return paragraphs.ToArray();
        }
    }
}
