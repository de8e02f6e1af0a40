namespace Printer.Helper
{
    /// <summary>
    /// Holds rendering settings and writes them as a DeviceInfo XML string for report output.
    /// Properties the constructor does not set stay at 0 and are written as 0.
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// The xml string formater for report viewer.
        /// </summary>
        private const string xmlFormater = "<DeviceInfo>  \r\n                <ColorDepth>{0}</ColorDepth>  \r\n                <Columns>{1}</Columns>  \r\n                <ColumnSpacing>{2}</ColumnSpacing>  \r\n                <DpiX>{3}</DpiX>  \r\n                <DpiY>{4}</DpiY>  \r\n                <EndPage>{5}</EndPage>  \r\n                <MarginBottom>{6}</MarginBottom>  \r\n                <MarginLeft>{7}</MarginLeft>  \r\n                <MarginRight>{8}</MarginRight>  \r\n                <MarginTop>{9}</MarginTop>  \r\n                <OutputFormat>{10}</OutputFormat>  \r\n                <PageHeight>{11}</PageHeight>  \r\n                <PageWidth>{12}</PageWidth>  \r\n                <StartPage>{13}</StartPage>  \r\n                </DeviceInfo>";

        /// <summary>
        /// Both XML methods write the member name through ToString, not the number, so renaming a
        /// member changes the OutputFormat text. An unset OutputFormat is BMP (0).
        /// </summary>
        public enum GDIOutputFormat : int
        {
            BMP = 0,
            EMF = 1,
            GIF = 2,
            JPEG = 3,
            PNG = 4,
            TIFF = 5
        }

        /// <summary>
        /// Gets or sets the color depth.
        /// </summary>
        /// <value>
        /// The color depth.
        /// </value>
        public int ColorDepth
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the columns.
        /// </summary>
        /// <value>
        /// The columns.
        /// </value>
        public int Columns
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the column spacing.
        /// </summary>
        /// <value>
        /// The column spacing.
        /// </value>
        public int ColumnSpacing
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the dpi x.
        /// </summary>
        /// <value>
        /// The dpi x.
        /// </value>
        public int DpiX
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the dpi y.
        /// </summary>
        /// <value>
        /// The dpi y.
        /// </value>
        public int DpiY
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the end page.
        /// </summary>
        /// <value>
        /// The end page.
        /// </value>
        public int EndPage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the margin bottom.
        /// </summary>
        /// <value>
        /// The margin bottom.
        /// </value>
        public int MarginBottom
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the margin left.
        /// </summary>
        /// <value>
        /// The margin left.
        /// </value>
        public int MarginLeft
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the margin right.
        /// </summary>
        /// <value>
        /// The margin right.
        /// </value>
        public int MarginRight
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the margin top.
        /// </summary>
        /// <value>
        /// The margin top.
        /// </value>
        public int MarginTop
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the output format.
        /// </summary>
        /// <value>
        /// The output format.
        /// </value>
        public GDIOutputFormat OutputFormat
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the height of the page.
        /// </summary>
        /// <value>
        /// The height of the page.
        /// </value>
        public int PageHeight
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the width of the page.
        /// </summary>
        /// <value>
        /// The width of the page.
        /// </value>
        public int PageWidth
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the start page.
        /// </summary>
        /// <value>
        /// The start page.
        /// </value>
        public int StartPage
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfo"/> class.
        /// </summary>
        public DeviceInfo()
        {
            // The page range defaults to 1 to 1, so only the first page is rendered unless
            // StartPage and EndPage are changed.
            ColorDepth = 24;
            Columns = 0;
            StartPage = 1;
            EndPage = 1;
        }

        /// <summary>
        /// Gets the device information.
        /// </summary>
        /// <returns>The device information.</returns>
        public string GetDeviceInfo()
        {
            string returnValue;
            // Argument order must match the numbered placeholders in xmlFormater. EndPage is {5}
            // and StartPage comes last at {13}, so moving one argument puts its value in the wrong
            // element. With defaults the output begins <ColorDepth>24</ColorDepth> and
            // <Columns>0</Columns>.
            returnValue = string.Format(DeviceInfo.xmlFormater, ColorDepth, Columns, ColumnSpacing, 
                                                                DpiX, DpiY, EndPage, MarginBottom, MarginLeft, 
                                                                MarginRight, MarginTop, 
                                                                OutputFormat.ToString(), PageHeight, PageWidth, 
                                                                StartPage);
            return returnValue;
        }

        /// <summary>
        /// Gets the device information for image.
        /// </summary>
        /// <returns>The xml string formater for report viewer.</returns>
        public string GetDeviceInfoForImage()
        {
            string returnValue;
            // Writes only the page range, output format and resolution. Margins, page size,
            // columns, column spacing and colour depth are left out of this string.
            returnValue = string.Format("<DeviceInfo><StartPage>{0}</StartPage><EndPage>{1}</EndPage><OutputFormat>{2}</OutputFormat><DpiX>{3}</DpiX><DpiY>{4}</DpiY></DeviceInfo>", StartPage, EndPage, OutputFormat.ToString(), DpiX, DpiY);
            return returnValue;
        }

    }
}
