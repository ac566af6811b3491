// Stand-in for the imaging library: pipelines (a source, transforms, a sink) run as whole bitmaps in memory.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Aurigma.GraphicsMill
{
    public abstract class PipelineElement : IDisposable
    {
        public static Pipeline operator +(PipelineElement first, PipelineElement second)
        {
            var pipeline = first as Pipeline ?? new Pipeline { first };
            pipeline.Add(second);
            return pipeline;
        }

        /// <summary>As the first element: the image this element gives.</summary>
        internal virtual Bitmap Produce() =>
            throw new InvalidOperationException($"{GetType().Name} cannot start a pipeline.");

        /// <summary>As a middle element: the image made from the one before.</summary>
        internal virtual Bitmap Process(Bitmap source) =>
            throw new InvalidOperationException($"{GetType().Name} cannot transform an image.");

        /// <summary>As the last element: takes the result.</summary>
        internal virtual void Consume(Bitmap result) =>
            throw new InvalidOperationException($"{GetType().Name} cannot end a pipeline.");

        public virtual void Dispose()
        {
        }
    }

    public class Pipeline : PipelineElement, IEnumerable<PipelineElement>
    {
        private readonly List<PipelineElement> _elements = new List<PipelineElement>();

        public void Add(PipelineElement element)
        {
            if (element is Pipeline other)
                _elements.AddRange(other._elements);
            else
                _elements.Add(element ?? throw new ArgumentNullException(nameof(element)));
        }

        public bool Remove(PipelineElement element) => _elements.Remove(element);

        public static void Run(Pipeline pipeline) => pipeline.Run();

        public void Run()
        {
            if (_elements.Count < 2)
                throw new InvalidOperationException("A pipeline needs a source and a sink.");

            var image = _elements[0].Produce();
            for (var i = 1; i < _elements.Count - 1; i++)
            {
                var next = _elements[i].Process(image);
                if (!ReferenceEquals(next, image) && !ReferenceEquals(image, _elements[0]))
                    image.Dispose();
                image = next;
            }
            var sink = _elements[_elements.Count - 1];
            var owned = !ReferenceEquals(image, _elements[0]);
            if (sink is Bitmap && !owned)
            {
                image = image.Clone();
                owned = true;
            }
            sink.Consume(image);
            if (owned && !(sink is Bitmap))
                image.Dispose();
        }

        public void DisposeAllElements()
        {
            foreach (var element in _elements)
                element.Dispose();
            _elements.Clear();
        }

        internal override Bitmap Produce()
        {
            var image = _elements[0].Produce();
            for (var i = 1; i < _elements.Count; i++)
                image = _elements[i].Process(image);
            return image;
        }

        public IEnumerator<PipelineElement> GetEnumerator() => _elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
