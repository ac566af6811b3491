// Stand-in for the imaging library's PSD reader: the reader, its layer tree and spot channels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Aurigma.GraphicsMill.Codecs.Psd
{
    /// <summary>
    /// Reads a layered Photoshop document (PSD or PSB). Frames come in the file's order, bottom layer first;
    /// <see cref="Frames"/> lists every layer that is not a group, <see cref="GroupedFrames"/> the top level of the
    /// layer tree, where groups hold their layers in <see cref="PsdGroupFrame.Frames"/>.
    /// </summary>
    public class PsdReader : ImageReader
    {
        private readonly PsdFile _file;

        public PsdReader(string fileName) : this(File.ReadAllBytes(fileName))
        {
        }

        public PsdReader(Stream stream) : this(ReadAll(stream))
        {
        }

        private PsdReader(byte[] data)
        {
            _file = PsdFile.Read(data);

            var frames = new List<PsdFrame>();
            var levels = new Stack<List<PsdFrame>>();
            var current = new List<PsdFrame>();
            foreach (var layer in _file.Layers)
            {
                switch (layer.SectionType)
                {
                    case 3: // end-of-group divider: the group's layers follow it
                        levels.Push(current);
                        current = new List<PsdFrame>();
                        break;
                    case 1:
                    case 2: // the group itself closes the list of its layers
                        var group = new PsdGroupFrame(this, layer, current);
                        current = levels.Count > 0 ? levels.Pop() : new List<PsdFrame>();
                        current.Add(group);
                        break;
                    default:
                        var frame = PsdFrame.Create(this, layer);
                        current.Add(frame);
                        frames.Add(frame);
                        break;
                }
            }
            while (levels.Count > 0)
            {
                var parent = levels.Pop();
                parent.AddRange(current);
                current = parent;
            }

            Frames = frames.AsReadOnly();
            GroupedFrames = current.AsReadOnly();
            SpotChannels = _file.ExtraChannels
                .Where(c => c.Kind == 2 && c.Index < _file.ChannelCount)
                .Select(c => new PsdSpotChannel(this, c))
                .ToList()
                .AsReadOnly();
        }

        internal PsdFile Document => _file;

        public override FileFormat FileFormat => FileFormat.Psd;

        public override int Width => _file.Width;

        public override int Height => _file.Height;

        public override float DpiX => _file.DpiX;

        public override float DpiY => _file.DpiY;

        public override PixelFormat PixelFormat => PsdPixels.GetPixelFormat(_file, _file.HasMergedAlpha);

        /// <summary>Every layer that is not a group, bottom first.</summary>
        public new IList<PsdFrame> Frames { get; }

        /// <summary>The top level of the layer tree, bottom first.</summary>
        public IList<PsdFrame> GroupedFrames { get; }

        /// <summary>Extra channels of the composite image that hold spot colour inks.</summary>
        public IList<PsdSpotChannel> SpotChannels { get; }

        /// <summary>As a plain image reader, a PSD file gives its composite image.</summary>
        protected override IReadOnlyList<Frame> GetFrames()
        {
            return _file.CompositeOffset >= 0 ? new Frame[] { new PsdCompositeFrame(_file) } : new Frame[0];
        }
    }
}
