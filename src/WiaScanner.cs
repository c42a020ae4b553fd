/*
 * Lets the user pick a WIA device, connects to it through DeviceManager and scans pages from its
 * first item into temporary JPEG files, returning their paths. Scan stores the connected device in
 * a static field that getValue and setValue read, so those helpers only work after Scan has
 * connected. Before transfer, a first pass over the device and item properties finds the document
 * handling properties and clamps the requested resolutions, and a second pass writes those
 * resolutions to properties by name. Pages are then transferred in a loop that repeats only while
 * a feeder reports more paper. Failures are shown in message boxes and generally end the scan
 * early.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using PeldeRen.Wia;
using WIA;

namespace PeldeRen
{
    static class WiaScanner
    {
        /// <summary>
        /// Shared static state: Scan sets it to null on entry and assigns it on a successful
        /// connect.
        /// </summary>
        public static Device device;
        public static System.Collections.ArrayList m_rgItems = new System.Collections.ArrayList();



        /// <summary>
        /// The property collection is indexed by the ID's decimal string, so the numeric ID is
        /// converted first.
        /// </summary>
        static object getValue(uint id)
        {
            return getValue(id.ToString());
        }

        static object getValue(string szID)
        {
            // Walks Properties, then Item for the given ID, then Value, all through late-bound Com
            // calls on the static device.
            return Com.getProperty(Com.getProperty(Com.getProperty(device, "Properties"), "Item", szID), "Value");
        }

        /// <summary>
        /// Same path as getValue, but writes Value; Scan uses this form to switch the document
        /// handling selection.
        /// </summary>
        static void setValue(string szID, string szValue)
        {
            Com.setProperty(Com.getProperty(Com.getProperty(device, "Properties"), "Item", szID), "Value", szValue);
        }
        static void setValue(string szID, int nValue)
        {
            Com.setProperty(Com.getProperty(Com.getProperty(device, "Properties"), "Item", szID), "Value", nValue);
        }


        /// <summary>
        /// Linear search over the installed encoders for an exact MIME type match; returns null
        /// when none matches.
        /// </summary>
        static private ImageCodecInfo getEncoderInfo(string mimeType)
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < encoders.Length; i++)
                if (encoders[i].MimeType == mimeType)
                    return encoders[i];
            return null;
        }

        static private void saveJpeg(string path, Bitmap img, long quality)
        {
            // Encoder parameter for image quality
            EncoderParameter qualityParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            // Jpeg image codec 
            ImageCodecInfo jpegCodec = getEncoderInfo("image/jpeg");

            // Without a JPEG encoder the method returns without writing a file and without raising
            // an error.
            if (jpegCodec == null)
                return;

            // One parameter slot is enough because only the quality is set.
            EncoderParameters encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = qualityParam;
            img.Save(path, jpegCodec, encoderParams);
        }

        public static System.Collections.ArrayList Scan(int hDpi, int vDpi, bool useADF, bool showItemDialog)
        {
            // Clearing device first means a failed connect, or a selected device ID that matches
            // no DeviceInfos entry, leaves it null and leads to the throw after the try block.
            device = null;
            System.Collections.ArrayList rgItems = new System.Collections.ArrayList();

            WIA.CommonDialog dialog;
            object oItem;
            object oProperties;

            int cProps = 0;
            int i = 0;
            bool feederAvailable = false;
            object documentHandlingStatus = null;

            try
            {
                ICommonDialog dlg = new WIA.CommonDialog();
                Device selectedDevice = dlg.ShowSelectDevice(WiaDeviceType.UnspecifiedDeviceType, true, false);
                // A null selection returns the empty list at once, with no message and no
                // exception.
                if (selectedDevice == null)
                    return rgItems;
                // The device is connected again through the DeviceInfos entry whose DeviceID
                // matches the selection; the collection is 1-based, hence iCounter + 1.
                var deviceManager = new DeviceManager();
                object deviceInfos = Com.getProperty(deviceManager, "DeviceInfos");
                int cDeviceInfos = (int)Com.getDefaultProperty(deviceInfos, "Count");
                for (int iCounter = 0; iCounter < cDeviceInfos; iCounter++)
                {
                    object oDeviceInfo = Com.getProperty(deviceInfos, "Item", iCounter + 1);
                    if ((string)Com.getDefaultProperty(oDeviceInfo, "DeviceID") == selectedDevice.DeviceID)
                    {
                        try
                        {
                            device = (Device)Com.invokeMethod(oDeviceInfo, "Connect");
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show(String.Format("Error connecting to scanner: {0}", ex), "Scanner", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        // The search stops at the first match whether or not Connect succeeded;
                        // after a failed connect device is still null.
                        break;
                    }
                }

            }
            catch (System.Exception e)
            {
                // The code reports this as "no WIA-compatible scanners". After the message, device
                // is still null, so the throw below follows. Any other failure is shown and
                // returns the empty list.
                if (e.Message.IndexOf(@"0x80210015", StringComparison.Ordinal) != -1)
                    MessageBox.Show("There are no WIA-compatible scanners attached to this machine", "Scanning", MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                {
                    MessageBox.Show(e.Message, "Scanning", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return rgItems;
                }
            }

            // Reached when no entry matched, Connect failed, or the "no WIA-compatible scanners"
            // error was reported.
            if (device == null)
                throw new System.Exception(@"Scanner is not set!");

            dialog = new WIA.CommonDialog();
            // Only the first item (index 1) is used, both for resolution properties and for
            // transfer.
            oItem = Com.getProperty(Com.getProperty(device, "Items"), "Item", 1);
            oProperties = Com.getProperty(device, "Properties");
            cProps = (int)Com.getDefaultProperty(oProperties, "Count");
            object oItemProperties = Com.getProperty(oItem, "Properties");
            int cItemProps = (int)Com.getDefaultProperty(oItemProperties, "Count");

            // The first pass records whether the device exposes document handling and keeps the
            // status property for the feeder loop. It also clamps the two resolution properties,
            // which are the item's: its properties follow the device's in this pass.
            for (i = 0; i < cProps + cItemProps; i++)
            {
                // One index covers both collections: with cProps of 10, i = 12 reads item property
                // 3.
                object oProperty = i < cProps ? Com.getProperty(oProperties, "Item", i + 1) : Com.getProperty(oItemProperties, "Item", i - cProps + 1);
                int id = (int)Com.getProperty(oProperty, "PropertyID");
                Console.WriteLine(id);

                switch (id)
                {
                    case (int)WiaProperties.WiaDpsDocumentHandlingSelect:
                        feederAvailable = true;
                        break;
                    case (int)WiaProperties.WiaDpsDocumentHandlingStatus:
                        documentHandlingStatus = oProperty;
                        break;
                    case 6147:
                        // A requested value of 0 adopts the current value and writes nothing.
                        // Otherwise the smaller value wins and is written back: requesting 600
                        // with a current 300 writes 300, and requesting 200 writes 200.
                        if (hDpi == 0)
                        {
                            hDpi = (int)Com.getProperty(oProperty, "Value");
                        }
                        else
                        {
                            int newDpi = (int)Com.getProperty(oProperty, "Value");
                            if (hDpi > newDpi)
                            {
                                hDpi = newDpi;
                            }
                            Com.setProperty(oProperty, "Value", hDpi);
                        }
                        break;
                    case 6148:
                        if (vDpi == 0)
                        {
                            vDpi = (int)Com.getProperty(oProperty, "Value");
                        }
                        else
                        {
                            int newDpi = (int)Com.getProperty(oProperty, "Value");
                            if (vDpi > newDpi)
                            {
                                vDpi = newDpi;
                            }
                            Com.setProperty(oProperty, "Value", vDpi);
                        }
                        break;
                }
            }

            int maxHDpi = System.Convert.ToInt16(hDpi * 8.25);
            int maxVDpi = System.Convert.ToInt16(vDpi * 11.65);

            // The second pass covers only device properties and matches by display name rather
            // than ID. It writes the already-clamped hDpi and vDpi and prints each property.
            for (int i2 = 0; i2 < cProps; i2++)
            {
                object oProperty = Com.getProperty(oProperties, "Item", i2 + 1);
                int id = (int)Com.getProperty(oProperty, "PropertyID");
                string name = (string)Com.getProperty(oProperty, "Name");
                object value = Com.getProperty(oProperty, "Value");
                Console.WriteLine("{0} - {1}: {2}", id, name, value);

                if (!name.Equals("Page Size"))
                {
                    if (name.Equals("Horizontal Optical Resolution"))
                    {
                        Com.setProperty(oProperty, "Value", hDpi);
                    }
                    else if (name.Equals("Vertical Optical Resolution"))
                    {
                        Com.setProperty(oProperty, "Value", vDpi);
                    }
                }



            }



            // The feeder asked for is used only when the device exposes
            // WiaDpsDocumentHandlingSelect; otherwise the flatbed scans.
            useADF = useADF && feederAvailable;
            if (useADF)
                setValue(WiaProperties.WiaDpsDocumentHandlingSelect.ToString(), WIA_DPS_DOCUMENT_HANDLING_SELECT.FEEDER.ToString());

            if (showItemDialog)
                Com.invokeMethod(dialog, "ShowItemProperties", new object[] { oItem, false });

            // nScanOK counts saved pages and decides what a failure does: with pages already saved
            // the loop ends quietly; on the first page the error is reported.
            int nScanOK = 0;
            bool keepScanning = true;

            while (keepScanning)
            {
                try
                {
                    object transferResult;
                    WIA.ImageFile image;
                    try
                    {
                        // The transfer call may return an Exception instead of throwing, so both
                        // forms are handled. A returned exception on the first page shows its
                        // inner message and returns the empty list.
                        transferResult = Com.invokeMethod(dialog, "ShowTransfer", new object[] { oItem, "{b96b3cab-0728-11d3-9d7b-0000f81ef32e}", false });
                        if (transferResult is System.Exception)
                        {
                            if (nScanOK > 0) break;
                            MessageBox.Show(((System.Exception)transferResult).InnerException.Message, "Scanner", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return rgItems;
                        }
                        image = (WIA.ImageFile)transferResult;

                    }
                    catch (System.Exception)
                    {
                        if (nScanOK > 0) break;
                        // Rethrowing sends a first-page failure to the outer catch, which maps
                        // error codes and may retry on the flatbed.
                        throw;
                    }

                    // The transferred bytes are decoded into a Bitmap and saved again as a quality
                    // 90 JPEG under a new temp path; the path is then added in scan order.
                    MemoryStream tempStream = new MemoryStream((byte[])Com.getProperty(Com.getProperty(image, "FileData"), "BinaryData"));
                    Bitmap bmp = new Bitmap(tempStream);
                    nScanOK++;
                    string filePath = FileSystem.getTempFile("jpg");
                    saveJpeg(filePath, bmp, 90);
                    rgItems.Add(filePath);

                    // Both objects are disposed only after saving, because the Bitmap reads from
                    // the stream.
                    bmp.Dispose();
                    tempStream.Dispose();

                    // Scanning stops after one page unless the feeder is used. With the feeder it
                    // continues while FEED_READY is set in the status property; continue with
                    // keepScanning false exits the loop.
                    keepScanning = false;

                    if (!useADF)
                        continue;

                    // The status property kept in the first pass is read again after each page,
                    // and FEED_READY is tested as a bit flag.
                    uint dpsStatus = System.Convert.ToUInt32(Com.getProperty(documentHandlingStatus, "Value"));
                    if ((dpsStatus & WIA_DPS_DOCUMENT_HANDLING_STATUS.FEED_READY) != 0)
                        keepScanning = true;
                }
                catch (System.Exception e)
                {
                    // If the error the code labels "Paper Empty" comes on the first feeder page,
                    // the code switches to the flatbed by writing 2 and retries.
                    if (nScanOK == 0 && e.Message.IndexOf(@"0x80210003", StringComparison.Ordinal) != -1 && useADF)
                    {
                        // keepScanning is still true here, so the loop repeats the same transfer
                        // on the flatbed.
                        useADF = false;
                        setValue(WiaProperties.WiaDpsDocumentHandlingSelect.ToString(), WIA_DPS_DOCUMENT_HANDLING_SELECT.FLATBED.ToString());
                    }
                    else
                    {
                        // Any other error ends the loop, and pages already saved are still
                        // returned.
                        keepScanning = false;
                        string strErrorMessage = e.Message;

                        // Errors containing 0x80210003 end the scan with no message; other errors
                        // are shown, using the code's labels where a listed code matches.
                        if (strErrorMessage.IndexOf(@"0x80210003", StringComparison.Ordinal) == -1)
                        {
                            if (strErrorMessage.IndexOf(@"0x80210001", StringComparison.Ordinal) != -1)
                                strErrorMessage = "General error";
                            else if (strErrorMessage.IndexOf(@"0x80210002", StringComparison.Ordinal) != -1)
                                strErrorMessage = "Paper Jam";
                            else if (strErrorMessage.IndexOf(@"0x80210003", StringComparison.Ordinal) != -1)
                                strErrorMessage = "Paper Empty";
                            MessageBox.Show(strErrorMessage, "Scanner", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }
                }
            } //while loop

            // Returns the temp JPEG paths, which is an empty list if no page was saved.
            return rgItems;
        }
    }
}
