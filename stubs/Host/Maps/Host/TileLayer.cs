// Stand-in for the host program: a tile layer, its grid, tiles and planes; each change raises PropertyChanged.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Maps.Plugins.DataTypes;
using Maps.Plugins.Interfaces;
using Rendario.Applications.Perseus.Base.Types;

namespace Maps.Host
{
    public class TileLayer : ITileLayer
    {
        private uint columns = 1;
        private Angle scanRotation;
        private TileAcquisitionOrder tileAcquisitionOrder;
        private int referenceChannelIndex;
        private string displayName = "Tile Set";
        private Length tileHfw = new Length(100e-6);
        private double horizontalOverlap = 0.1;
        private double verticalOverlap = 0.1;
        private LayerPixelFormat pixelFormat = new LayerPixelFormat(8);
        private LayerPermission permissions = LayerPermission.All;
        private Position origin = new Position(new Length(0), new Length(0), null, null, null, null);

        public event PropertyChangedEventHandler PropertyChanged;

        public TileLayer()
        {
            ResizeWithMask(1, 1);
        }

        public Guid Guid { get; } = Guid.NewGuid();

        public Guid PluginGuid { get; set; }

        public string DisplayName { get => displayName; set => Change(ref displayName, value); }

        public uint Rows
        {
            get => (uint)(Tiles.Count / Columns);
            set => ResizeWithMask(Columns, value);
        }

        public uint Columns
        {
            get => columns;
            set => ResizeWithMask(value, Rows);
        }

        public Length TileHfw { get => tileHfw; set => Change(ref tileHfw, value); }

        public Length TotalHfw => new Length(tileHfw.Meters * (1 + (Columns - 1.0) * (1 - horizontalOverlap)));

        public Length TotalVfw => new Length(tileHfw.Meters * TilePixelHeight / TilePixelWidth * (1 + (Rows - 1.0) * (1 - verticalOverlap)));

        public double HorizontalOverlap { get => horizontalOverlap; set => Change(ref horizontalOverlap, value); }

        public double VerticalOverlap { get => verticalOverlap; set => Change(ref verticalOverlap, value); }

        public int TilePixelWidth { get; private set; } = 768;

        public int TilePixelHeight { get; private set; } = 512;

        public void SetScanResolution(int width, int height)
        {
            TilePixelWidth = width;
            TilePixelHeight = height;
            Raise(nameof(TilePixelWidth));
            Raise(nameof(TilePixelHeight));
        }

        public LayerPixelFormat PixelFormat { get => pixelFormat; set => Change(ref pixelFormat, value); }

        public bool HasAcquiredTiles => Tiles.Any(t => t.Acquired);

        public bool AllTilesAreAcquired => Tiles.All(t => t.Acquired);

        public bool SuspendTileUpdates { get; set; }

        /// <summary>Tiles keep their state where the new grid still has them, row by row.</summary>
        public void ResizeWithMask(uint columns, uint rows)
        {
            var old = Tiles;
            var oldColumns = this.columns;
            Tiles = new List<Tile>();
            for (var row = 0; row < rows; row++)
            {
                for (var column = 0; column < columns; column++)
                {
                    var index = row * oldColumns + column;
                    var tile = column < oldColumns && index < old.Count ? old[(int)index] : new Tile();
                    (tile.TileLayerGuid, tile.Column, tile.Row) = (Guid, column, row);
                    Tiles.Add(tile);
                }
            }
            this.columns = columns;
            Raise(nameof(Columns));
            Raise(nameof(Rows));
        }

        /// <summary>The stand-in keeps no grid mask: every tile of the grid is in it.</summary>
        public void TryRefreshGridMask()
        {
        }

        public LayerPermission Permissions { get => permissions; set => Change(ref permissions, value); }

        public List<Tile> Tiles { get; private set; } = new List<Tile> { new Tile() };

        ITileGrid ITileLayer.Tiles => new TileGrid(this);

        private class TileGrid : ITileGrid
        {
            private readonly TileLayer layer;

            public TileGrid(TileLayer layer)
            {
                this.layer = layer;
            }

            public ITile this[int column, int row] => layer.Tiles[row * (int)layer.Columns + column];

            public IEnumerator<ITile> GetEnumerator() => layer.Tiles.GetEnumerator();

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public int CountAcquiredTiles() => Tiles.Count(t => t.Acquired);

        public IList<int> PlaneInfos { get; } = new List<int> { 0 };

        public uint Planes => (uint)PlaneInfos.Count;

        public int FirstPlaneIndex => PlaneInfos.Count == 0 ? 0 : PlaneInfos.Min();

        public TimeSpan? ElapsedAcquisitionTime { get; set; }

        public List<ILayer> Layers { get; } = new List<ILayer>();

        IEnumerable<ILayer> ITileLayer.Layers => Layers;

        public Position Origin { get => origin; set => Change(ref origin, value); }

        public Angle ScanRotation { get => scanRotation; set => Change(ref scanRotation, value); }

        public TileAcquisitionOrder TileAcquisitionOrder { get => tileAcquisitionOrder; set => Change(ref tileAcquisitionOrder, value); }

        public int ReferenceChannelIndex { get => referenceChannelIndex; set => Change(ref referenceChannelIndex, value); }

        public int NumberOfChannels { get; set; } = 1;

        private void Change<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(field, value))
            {
                field = value;
                Raise(propertyName);
            }
        }

        private void Raise(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
