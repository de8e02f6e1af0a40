// System
using System;

// WPF
using System.Windows;

// Data
using System.Data.SqlClient;

// 3rd
using Newtonsoft.Json.Linq;
using Printer;
using Printer.Enum;
using Printer.Model;
using ralnoTia;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models;

namespace ralnoTia.PrintTemplate
{
    public partial class BaseTemplate
    {
        /// <summary>
        /// Prints Notes as one line of text, styled from the format's numeric fields, then starts a
        /// new row. When Notes is empty or null, nothing is printed and no row is added.
        /// </summary>
        public void TextFormat(PrinterCore myPrinter, SettingPrinterFormats format)
        {
            if (string.IsNullOrEmpty(format.Notes)) return;

            TextStyle font = new TextStyle();
            // Each integer setting is cast straight to its enum, so the stored numbers must match
            // the values of FontSize, StringAlignment and FontStyle.
            font.FontSize = (FontSize)format.Fontsize;
            font.StringAlignment = (System.Drawing.StringAlignment)format.Alignment;
            font.Width = format.Width;
            font.Offset = format.Offset;
            font.FontStyle = (System.Drawing.FontStyle)format.Fontstyle;
            font.Height = format.Height;
            myPrinter.PrintText(format.Notes, font);
            myPrinter.NewRow();
        }

        /// <summary>
        /// Resolves Notes against the fileFolder app setting under the application's base
        /// directory, after turning forward slashes into backslashes. For example, "logo/a.png"
        /// becomes BaseDirectory\&lt;fileFolder&gt;\logo\a.png.
        /// </summary>
        public void ImageFormat(PrinterCore myPrinter, SettingPrinterFormats format)
        {
            if (string.IsNullOrEmpty(format.Notes)) return;
            try
            {
                string fileFolder = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, System.Configuration.ConfigurationManager.AppSettings["fileFolder"]);
                string filePath = System.IO.Path.Combine(fileFolder, format.Notes.Replace("/", "\\"));
                // The path is logged before loading, so it stays in the log even if the load
                // fails.
                LogRecorder.WriteLog(filePath);
                // If the file is missing or loading or printing fails, the catch below skips both
                // the image and its row, and printing goes on.
                myPrinter.PrintImage(System.Drawing.Image.FromFile(filePath), (System.Drawing.StringAlignment)format.Alignment, true);
                myPrinter.NewRow();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike TextFormat, this runs even when Notes is empty: it prints a single space in the
        /// format's style to give a blank row.
        /// </summary>
        public void SpaceFormat(PrinterCore myPrinter, SettingPrinterFormats format)
        {
            TextStyle font = new TextStyle();
            font.FontSize = (FontSize)format.Fontsize;
            font.StringAlignment = (System.Drawing.StringAlignment)format.Alignment;
            font.Width = format.Width;
            font.Offset = format.Offset;
            font.FontStyle = (System.Drawing.FontStyle)format.Fontstyle;
            font.Height = format.Height;
            myPrinter.PrintText(" ", font);
            myPrinter.NewRow();
        }

        /// <summary>
        /// Ignores the format and always draws at FontSize.X10; SingleLine below does the same.
        /// </summary>
        public void DoubleLine(PrinterCore myPrinter, SettingPrinterFormats format)
        {
            myPrinter.PrintDoubleLine(FontSize.X10);
            myPrinter.NewRow();
        }

        public void SingleLine(PrinterCore myPrinter, SettingPrinterFormats format)
        {
            myPrinter.PrintLine(FontSize.X10);
            myPrinter.NewRow();
        }

        public void BarCode(PrinterCore myPrinter, SettingPrinterFormats format, OrderListModel orderEntity)
        {
            // With no order, nothing is printed, even when Notes holds fixed barcode text.
            if (orderEntity.Order == null) return;
            // Notes takes priority, and a failure encoding it is ignored. Otherwise the order Id
            // is encoded outside any try, so a failure there reaches the caller. No NewRow follows
            // either barcode.
            if (!string.IsNullOrEmpty(format.Notes))
            {
                try
                {
                    myPrinter.BarCode(format.Notes, (System.Drawing.StringAlignment)format.Alignment);
                }
                catch { }
            }
            else
            {
                myPrinter.BarCode(orderEntity.Order.Id.ToString(), (System.Drawing.StringAlignment)format.Alignment);
            }
        }

        public void QRCode(PrinterCore myPrinter, SettingPrinterFormats format)
        {
            // An empty Notes prints no QR code. Otherwise Notes is encoded as a Model2 code, any
            // failure is ignored, and no row is added.
            if (!string.IsNullOrEmpty(format.Notes))
            {
                try
                {
                    myPrinter.QRCode(format.Notes, QRCodeType.Model2, (System.Drawing.StringAlignment)format.Alignment);
                }
                catch { }
            }
        }
    }
}
