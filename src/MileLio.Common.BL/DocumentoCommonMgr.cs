/*
 * Read-only queries over documents and invoices, plus helpers that build print objects, all run
 * through the context of the BLManager base; nothing here calls SaveChanges. The queries cover
 * internal number duplicates, the next internal and preprinted numbers, the latest created or
 * printed invoice of a POS, and an invoice's forms. Printer implementations are found by scanning
 * loaded assemblies, and a report is built from a stored layout bound to a single document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DevExpress.XtraReports.UI;
using MileLio.Commons.Interfaces;
using MileLio.Commons.Utils;
using MileLio.Entities;

namespace MileLio.Common.BL
{
    public class DocumentoCommonMgr : BLManager
    {
        public DocumentoCommonMgr(MileLioEntities context, Usuario usuario, Empresa empresa, Sucursal sucursal)
            : base(context, usuario, empresa, sucursal)
        {
        }

        /// <summary>
        /// Scans only assemblies already loaded in the AppDomain; an assembly whose types fail to
        /// load still contributes the types that did load. A type qualifies when it is a concrete
        /// class assignable to T with a public parameterless constructor, and each call creates new
        /// instances of all of them.
        /// </summary>
        internal static List<T> CreateImplementaciones<T>()
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                })
                .Where(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (T)Activator.CreateInstance(t)).ToList();
        }

        public long? CheckDocumentoManualExistente(Factura factura)
        {
            // The document's own ID is excluded so that checking a saved document doesn't match
            // itself; the cast to long? makes "none found" null rather than 0.
            return Context.EmptyDocumentoSet
                .Where(x => x.IDTipoDocumento == factura.IDTipoDocumento && x.SerieInterna == factura.SerieInterna
                            && x.NumeroInterno == factura.NumeroInterno && x.IDDocumento != factura.IDDocumento)
                .Select(x => (long?)x.IDDocumento).FirstOrDefault();
        }

        // Siguiente numero interno de la serie del tipo de documento
        public long GetSiguienteNumeroInterno(TipoDocumento tipoDoc)
        {
            // Highest number in the series plus one: numbers 5 and 7 give 8, and an empty series
            // gives 0 + 1 = 1 through DefaultIfEmpty. This only reads, so nothing is reserved.
            return Context.EmptyDocumentoSet
                .Where(x => x.IDTipoDocumento == tipoDoc.IDTipoDocumento && x.SerieInterna == tipoDoc.SerieInterna)
                .Select(x => x.NumeroInterno).DefaultIfEmpty(0L).Max() + 1;
        }

        public Imprimible GetImprimible(long implId)
        {
            // Returns the first implementation whose IDImplementacion matches, or null if none
            // does.
            return CreateImplementaciones<Imprimible>().FirstOrDefault(x => x.IDImplementacion == implId);
        }

        public SerieNumero GetSiguienteNumeroPreimpreso(EntityID<TipoDocumento> tipoDocumento, EntityID<POS> pos)
        {
            var form = Context.EmptyFormularioNumeradorSet.FirstOrDefault(x => x.IDTipoDocumento == tipoDocumento.ID && x.IDPOS == pos.ID);
            // Null when the type has no numbering form for the POS; UltimoNumero + 1 is returned
            // but not written back.
            return form == null ? null : new SerieNumero { Serie = form.Serie, Numero = form.UltimoNumero + 1 };
        }

        public DocReimprimir GetUltimoDocumentoCreado(TipoDocumento tipoDocumento, long idPos)
        {
            // Suspended invoices are skipped, and equal FechaDocumento values are ordered by the
            // higher IDDocumento. Impreso is true once FechaImpresion is set, and the result is
            // null when nothing matches.
            return Context.EmptyFacturaSet
                .Where(x => x.IDTipoDocumento == tipoDocumento.IDTipoDocumento && x.IDPOS == idPos && !x.Suspendida)
                .OrderByDescending(x => x.FechaDocumento).ThenByDescending(x => x.IDDocumento)
                .Select(x => new DocReimprimir { ID = x.IDDocumento, Nombre = x.Nombre, FechaDocumento = x.FechaDocumento, Impreso = x.FechaImpresion.HasValue })
                .FirstOrDefault();
        }

        public EntityID<Factura> GetUltimaFacturaImpresaEnPos(bool esDevolucion, EntityID<POS> pos)
        {
            // Only printed invoices whose type's EsDevolucion equals esDevolucion count; with no
            // match, GetEntityID is called on null.
            return Context.EmptyFacturaSet
                .Where(x => x.IDPOS == pos.ID && x.FechaImpresion.HasValue && x.TipoDocumento.EsDevolucion == esDevolucion)
                .OrderByDescending(x => x.FechaImpresion).FirstOrDefault().GetEntityID();
        }

        public List<SerieNumero> GetFormulariosDocumento(EntityID<TipoDocumento> tipoDocumento, string serie, long numero, long idPos)
        {
            var factura = Context.EmptyFacturaSet.FirstOrDefault(x => x.IDTipoDocumento == tipoDocumento.ID && x.SerieInterna == serie
                                                                     && x.NumeroInterno == numero && x.IDPOS == idPos);
            // No matching invoice gives an empty list, not null.
            if (factura == null)
                return new List<SerieNumero>();
            return factura.Formularios.Select(x => new SerieNumero { Serie = x.Serie, Numero = x.Numero }).ToList();
        }

        public XtraReport CreateDocumentReport(ReporteLayout reporteLayout, Documento documento)
        {
            var report = new XtraReport();
            // The layout bytes are read while the stream is open, and the report is then bound to
            // a one-item list holding the document.
            using (var stream = new MemoryStream(reporteLayout.Layout))
                report.LoadLayout(stream);
            report.DataSource = new List<Documento> { documento };
            return report;
        }
    }
}
