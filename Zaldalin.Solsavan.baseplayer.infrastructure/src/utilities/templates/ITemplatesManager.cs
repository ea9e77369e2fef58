/*
 * Contract for preloading and merging templates described by an XML document, with the outcome
 * reported through events instead of a return value.
 */
using System;
using System.Xml.Linq;
using Zaldalin.Solsavan.baseplayer.infrastructure.eventargs;

namespace Zaldalin.Solsavan.baseplayer.infrastructure.utilities.templates
{
    public interface ITemplatesManager
    {
        event EventHandler TemplatePreloadedAndMerged;
        event EventHandler TemplateNotSpecified;
        event EventHandler<CustomEventArgs<Exception>> TemplatePreloadFailed;

        /// <summary>
        /// Exactly which event follows depends on the implementation.
        /// </summary>
        void PreloadAndMerge(XDocument document);
    }
}
