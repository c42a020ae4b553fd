// Stand-in for the WIA automation library (Windows Image Acquisition), which exists only on
// Windows: the types that WiaScanner uses, with one simulated scanner behind them. The scanner
// has a flatbed and a document feeder holding three pages; each transfer makes a page image of
// the resolution and A4 extent that were set on the device.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace WIA
{
    public class CommonDialog : ICommonDialog
    {
        /// <summary>
        /// There is one device, so it is the one selected.
        /// </summary>
        public Device ShowSelectDevice(WiaDeviceType DeviceType = WiaDeviceType.UnspecifiedDeviceType, bool AlwaysSelectDevice = false, bool CancelError = false)
        {
            return new DeviceManager().DeviceInfos[1].Connect();
        }

        public ImageFile ShowTransfer(Item item, string FormatID, bool CancelError)
        {
            return item.Transfer();
        }
    }

    public class DeviceManager
    {
        public DeviceInfos DeviceInfos { get; } = new DeviceInfos();
    }

    public class DeviceInfos
    {
        private readonly DeviceInfo[] _infos = { new DeviceInfo() };

        public int Count => _infos.Length;

        public DeviceInfo this[int index] => _infos[index - 1];
    }

    public class DeviceInfo
    {
        public string DeviceID => Device.SimulatedDeviceId;

        public Device Connect()
        {
            return new Device();
        }
    }

    public class Property
    {
        public Property(int id, string name, object value)
        {
            PropertyID = id;
            Name = name;
            Value = value;
        }

        public int PropertyID { get; }
        public string Name { get; }
        public object Value { get; set; }
    }

    /// <summary>
    /// Indexed from 1 by position, or by property id (as text or number) or name.
    /// </summary>
    public class Properties
    {
        private readonly List<Property> _properties;

        public Properties(params Property[] properties)
        {
            _properties = properties.ToList();
        }

        public int Count => _properties.Count;

        public Property this[object index]
        {
            get
            {
                if (index is int position)
                {
                    return _properties[position - 1];
                }

                return _properties.First(p => p.PropertyID.ToString() == index.ToString() || p.Name == (string)index);
            }
        }
    }

    public class Items
    {
        private readonly Item[] _items;

        public Items(Item item)
        {
            _items = new[] { item };
        }

        public int Count => _items.Length;

        public Item this[int index] => _items[index - 1];
    }

    public class Item
    {
        private readonly Device _device;

        public Item(Device device, Properties properties)
        {
            _device = device;
            Properties = properties;
        }

        public Properties Properties { get; }

        public ImageFile Transfer()
        {
            return _device.ScanPage();
        }
    }

    public class Vector
    {
        public Vector(byte[] data)
        {
            BinaryData = data;
        }

        public byte[] BinaryData { get; }
    }

    public class ImageFile
    {
        public ImageFile(byte[] data)
        {
            FileData = new Vector(data);
        }

        public Vector FileData { get; }
    }

    /// <summary>
    /// The simulated scanner. The document handling select property (3088) chooses the feeder
    /// (1) or the flatbed (2); the status property (3087) has its feed-ready bit set while the
    /// feeder holds pages. An empty feeder answers the WIA paper-empty error. The resolution
    /// (6147, 6148) is a property of the scanner's item, as in WIA.
    /// </summary>
    public class Device
    {
        public const string SimulatedDeviceId = "{6BDD1FC6-810F-11D0-BEC7-08002BE2092F}\\0000";
        private const double WidthInches = 8.25;
        private const double HeightInches = 11.65;

        private readonly Property _handlingSelect = new Property(3088, "Document Handling Select", 2);
        private readonly Property _handlingStatus = new Property(3087, "Document Handling Status", 1);
        private readonly Property _horizontalResolution = new Property(6147, "Horizontal Resolution", 300);
        private readonly Property _verticalResolution = new Property(6148, "Vertical Resolution", 300);
        private int _feederPages = 3;
        private int _page;

        public Device()
        {
            Properties = new Properties(
                new Property(2, "Item Name", "Root"),
                new Property(7, "Name", "Simulated scanner"),
                _handlingStatus,
                _handlingSelect,
                new Property(3090, "Horizontal Optical Resolution", 600),
                new Property(3091, "Vertical Optical Resolution", 600));
            Items = new Items(new Item(this, new Properties(_horizontalResolution, _verticalResolution)));
        }

        public string DeviceID => SimulatedDeviceId;

        public Properties Properties { get; }

        public Items Items { get; }

        /// <summary>
        /// A BMP page of the A4 extent at the resolution set, with its page number on it.
        /// </summary>
        public ImageFile ScanPage()
        {
            if ((System.Convert.ToInt32(_handlingSelect.Value) & 1) != 0)
            {
                if (_feederPages == 0)
                {
                    throw new COMException("Exception from HRESULT: 0x80210003", unchecked((int)0x80210003));
                }

                _feederPages--;
                _handlingStatus.Value = _feederPages > 0 ? 1 : 0;
            }

            var width = (int)(WidthInches * System.Convert.ToInt32(_horizontalResolution.Value));
            var height = (int)(HeightInches * System.Convert.ToInt32(_verticalResolution.Value));
            using (var bitmap = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                graphics.DrawString($"Pagina {++_page}", SystemFonts.DefaultFont, Brushes.Black, width / 10f, height / 10f);
                bitmap.Save(stream, ImageFormat.Bmp);
                return new ImageFile(stream.ToArray());
            }
        }
    }
}
