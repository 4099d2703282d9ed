// Stand-in for Lucene.Net 3.0.3, which is not served: the 3.0 members that src calls, each handing on
// to Lucene.Net 4.8.0-beta00017 (referenced under the extern alias LuceneNet). Doc ids are global over
// the whole reader, as in 3.0: filters and term walks run on one atomic view of all segments.
extern alias LuceneNet;

using System;
using System.IO;
using System.Linq;
using LA = LuceneNet::Lucene.Net.Analysis;
using LD = LuceneNet::Lucene.Net.Documents;
using LI = LuceneNet::Lucene.Net.Index;
using LQ = LuceneNet::Lucene.Net.QueryParsers.Classic;
using LS = LuceneNet::Lucene.Net.Search;
using LU = LuceneNet::Lucene.Net.Util;

namespace Lucene.Net.Util
{
    /// <summary>
    /// Only LUCENE_30 is defined here, whereas Lucene.Net 3.0 also has earlier values and
    /// LUCENE_CURRENT; ToLucene maps it by name onto 4.8's LuceneVersion.
    /// </summary>
    public enum Version { LUCENE_30 }

    internal static class VersionExtensions
    {
        internal static LU.LuceneVersion ToLucene(this Version version)
        {
            return (LU.LuceneVersion)Enum.Parse(typeof(LU.LuceneVersion), version.ToString());
        }
    }

    public static class NumericUtils
    {
        public const int PRECISION_STEP_DEFAULT = LU.NumericUtils.PRECISION_STEP_DEFAULT;
    }

    public class OpenBitSetDISI
    {
        private readonly LU.OpenBitSetDISI bits;

        public OpenBitSetDISI(Search.DocIdSetIterator disi, int maxSize)
        {
            bits = new LU.OpenBitSetDISI(disi.Inner, maxSize);
        }

        public void InPlaceAnd(Search.DocIdSetIterator disi)
        {
            bits.InPlaceAnd(disi.Inner);
        }

        public Search.DocIdSetIterator Iterator()
        {
            return new Search.DocIdSetIterator(bits.GetIterator());
        }
    }
}

namespace Lucene.Net.Analysis
{
    public abstract class Analyzer
    {
        internal readonly LA.Analyzer Inner;

        internal Analyzer(LA.Analyzer inner)
        {
            Inner = inner;
        }

        public void Close()
        {
            Inner.Dispose();
        }
    }
}

namespace Lucene.Net.Analysis.Standard
{
    using Lucene.Net.Util;

    public class StandardAnalyzer : Analyzer
    {
        public StandardAnalyzer(Util.Version version)
            : base(new LuceneNet::Lucene.Net.Analysis.Standard.StandardAnalyzer(version.ToLucene()))
        { }
    }
}

namespace Lucene.Net.Documents
{
    public abstract class AbstractField
    {
        internal abstract LI.IIndexableField Build();
    }

    public class Field : AbstractField
    {
        public enum Store { YES, NO }
        public enum Index { NO, ANALYZED, NOT_ANALYZED }

        private readonly LD.Field field;

        public Field(string name, string value, Store store, Index index)
        {
#pragma warning disable 618 // the 3.0 form, kept in 4.8 as obsolete
            field = new LD.Field(name, value,
                (LD.Field.Store)Enum.Parse(typeof(LD.Field.Store), store.ToString()),
                (LD.Field.Index)Enum.Parse(typeof(LD.Field.Index), index.ToString()));
#pragma warning restore 618
        }

        internal override LI.IIndexableField Build()
        {
            return field;
        }
    }

    /// <summary>Indexed with the default precision step, NumericUtils.PRECISION_STEP_DEFAULT, that the range filters use.</summary>
    public class NumericField : AbstractField
    {
        private readonly string name;
        private readonly bool stored;
        private readonly bool indexed;
        private LD.Field field;

        public NumericField(string name, Field.Store store, bool index)
        {
            this.name = name;
            stored = store == Field.Store.YES;
            indexed = index;
        }

        public NumericField SetIntValue(int value)
        {
            field = new LD.Int32Field(name, value, FieldType(LD.Int32Field.TYPE_NOT_STORED));
            return this;
        }

        public NumericField SetFloatValue(float value)
        {
            field = new LD.SingleField(name, value, FieldType(LD.SingleField.TYPE_NOT_STORED));
            return this;
        }

        private LD.FieldType FieldType(LD.FieldType numericType)
        {
            return new LD.FieldType(numericType) { IsStored = stored, IsIndexed = indexed };
        }

        internal override LI.IIndexableField Build()
        {
            return field;
        }
    }

    public class Document
    {
        internal readonly LD.Document Inner;

        public Document() : this(new LD.Document())
        { }

        internal Document(LD.Document inner)
        {
            Inner = inner;
        }

        public void Add(AbstractField field)
        {
            Inner.Add(field.Build());
        }

        public string Get(string name)
        {
            return Inner.Get(name);
        }
    }
}

namespace Lucene.Net.Store
{
    public class Directory : IDisposable
    {
        internal readonly LuceneNet::Lucene.Net.Store.Directory Inner;

        internal Directory(LuceneNet::Lucene.Net.Store.Directory inner)
        {
            Inner = inner;
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public class FSDirectory : Directory
    {
        private FSDirectory(LuceneNet::Lucene.Net.Store.Directory inner) : base(inner)
        { }

        public static FSDirectory Open(DirectoryInfo path)
        {
            return new FSDirectory(LuceneNet::Lucene.Net.Store.FSDirectory.Open(path));
        }

        public static FSDirectory Open(string path)
        {
            return Open(new DirectoryInfo(path));
        }
    }
}

namespace Lucene.Net.Index
{
    using Lucene.Net.Analysis;
    using Lucene.Net.Documents;
    using Lucene.Net.Store;

    public class Term
    {
        public Term(string field, string text)
        {
            Field = field;
            Text = text;
        }

        public string Field { get; private set; }
        public string Text { get; private set; }
    }

    public class IndexWriter : IDisposable
    {
        public sealed class MaxFieldLength
        {
            public static readonly MaxFieldLength UNLIMITED = new MaxFieldLength();
        }

        private readonly LI.IndexWriter writer;

        /// <summary>
        /// Create true starts a new index in the folder; its other contents, such as a
        /// subfolder, stay. 4.8 has no field length limit, which is 3.0's UNLIMITED.
        /// </summary>
        public IndexWriter(Directory directory, Analyzer analyzer, bool create, MaxFieldLength maxFieldLength)
        {
            // With create false this opens CREATE_OR_APPEND, which makes a new index where none
            // exists; Lucene.Net 3.0 throws FileNotFoundException in that case. The config's
            // version is LUCENE_48, whatever version the analyzer was made with.
            var config = new LI.IndexWriterConfig(LU.LuceneVersion.LUCENE_48, analyzer.Inner)
            {
                OpenMode = create ? LI.OpenMode.CREATE : LI.OpenMode.CREATE_OR_APPEND
            };
            writer = new LI.IndexWriter(directory.Inner, config);
        }

        public void AddDocument(Document doc)
        {
            writer.AddDocument(doc.Inner.Fields);
        }

        public void Optimize()
        {
            writer.ForceMerge(1);
        }

        public void Commit()
        {
            writer.Commit();
        }

        /// <summary>Closes without committing, which releases the write lock.</summary>
        public void Rollback()
        {
            writer.Rollback();
        }

        public void Dispose()
        {
            writer.Dispose();
        }
    }

    public class IndexReader : IDisposable
    {
        private readonly LI.DirectoryReader reader;
        private LI.AtomicReader atomic;

        private IndexReader(LI.DirectoryReader reader)
        {
            this.reader = reader;
        }

        /// <summary>All segments as one reader, so that doc ids are global as in 3.0.</summary>
        internal LI.AtomicReader Atomic
        {
            get { return atomic ?? (atomic = LI.SlowCompositeReaderWrapper.Wrap(reader)); }
        }

        /// <summary>A 4.8 reader never writes, so both read-only and writable opens give one.</summary>
        public static IndexReader Open(Directory directory, bool readOnly)
        {
            return new IndexReader(LI.DirectoryReader.Open(directory.Inner));
        }

        public static bool IndexExists(Directory directory)
        {
            return LI.DirectoryReader.IndexExists(directory.Inner);
        }

        public int MaxDoc
        {
            get { return reader.MaxDoc; }
        }

        public TermEnum Terms(Term term)
        {
            return new TermEnum(Atomic.GetTerms(term.Field), term);
        }

        public TermDocs TermDocs(Term term)
        {
            return new TermDocs(Atomic.GetTermDocsEnum(new LI.Term(term.Field, term.Text)));
        }

        public Document Document(int n)
        {
            return new Document(reader.Document(n));
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }

    /// <summary>
    /// Stands on the first term of the field not less than the one it was given; Term is null
    /// past the field's last term.
    /// </summary>
    public class TermEnum
    {
        private readonly LI.TermsEnum terms;
        private readonly string field;

        internal TermEnum(LI.Terms fieldTerms, Term start)
        {
            field = start.Field;
            // The walk covers this one field only: a missing field gives a null Term at once, and
            // Next ends at the field's last term. Lucene.Net 3.0 instead goes on into the terms of
            // the fields that sort after it.
            if (fieldTerms != null)
            {
                terms = fieldTerms.GetEnumerator();
                if (terms.SeekCeil(new LU.BytesRef(start.Text)) != LI.TermsEnum.SeekStatus.END)
                {
                    Term = new Term(field, terms.Term.Utf8ToString());
                }
            }
        }

        public Term Term { get; private set; }

        public bool Next()
        {
            Term = Term != null && terms.MoveNext() ? new Term(field, terms.Term.Utf8ToString()) : null;
            return Term != null;
        }
    }

    public class TermDocs
    {
        private readonly LI.DocsEnum docs;

        internal TermDocs(LI.DocsEnum docs)
        {
            this.docs = docs;
        }

        public bool Next()
        {
            return docs != null && docs.NextDoc() != LS.DocIdSetIterator.NO_MORE_DOCS;
        }

        public int Doc
        {
            get { return docs.DocID; }
        }
    }
}

namespace Lucene.Net.QueryParsers
{
    using Lucene.Net.Analysis;
    using Lucene.Net.Search;
    using Lucene.Net.Util;

    public class ParseException : Exception
    {
        public ParseException(string message, Exception inner) : base(message, inner)
        { }
    }

    public class QueryParser
    {
        private readonly LQ.QueryParser parser;

        public QueryParser(Util.Version version, string field, Analyzer analyzer)
        {
            parser = new LQ.QueryParser(version.ToLucene(), field, analyzer.Inner);
        }

        public bool AllowLeadingWildcard
        {
            get { return parser.AllowLeadingWildcard; }
            set { parser.AllowLeadingWildcard = value; }
        }

        public Query Parse(string query)
        {
            try
            {
                return new Query(parser.Parse(query));
            }
            catch (LQ.ParseException e)
            {
                throw new ParseException(e.Message, e);
            }
        }
    }
}

namespace Lucene.Net.Search
{
    using Lucene.Net.Documents;
    using Lucene.Net.Index;

    public class Query
    {
        internal readonly LS.Query Inner;

        internal Query(LS.Query inner)
        {
            Inner = inner;
        }
    }

    public class ScoreDoc
    {
        internal ScoreDoc(int doc)
        {
            Doc = doc;
        }

        public int Doc { get; private set; }
    }

    public class TopDocs
    {
        internal TopDocs(LS.TopDocs topDocs)
        {
            TotalHits = topDocs.TotalHits;
            // Scores are dropped: ScoreDoc here carries only the doc id, unlike Lucene.Net 3.0,
            // whose ScoreDoc also has Score.
            ScoreDocs = topDocs.ScoreDocs.Select(scoreDoc => new ScoreDoc(scoreDoc.Doc)).ToArray();
        }

        public int TotalHits { get; private set; }
        public ScoreDoc[] ScoreDocs { get; private set; }
    }

    public class IndexSearcher : IDisposable
    {
        private readonly IndexReader reader;
        private readonly LS.IndexSearcher searcher;

        public IndexSearcher(IndexReader reader)
        {
            this.reader = reader;
            searcher = new LS.IndexSearcher(reader.Atomic);
        }

        public TopDocs Search(Query query, int n)
        {
            return new TopDocs(searcher.Search(query.Inner, n));
        }

        public Document Doc(int docId)
        {
            return reader.Document(docId);
        }

        /// <summary>As in 3.0, a searcher over a given reader leaves that reader open.</summary>
        public void Dispose()
        { }
    }

    public class DocIdSetIterator
    {
        public const int NO_MORE_DOCS = LS.DocIdSetIterator.NO_MORE_DOCS;

        internal readonly LS.DocIdSetIterator Inner;

        internal DocIdSetIterator(LS.DocIdSetIterator inner)
        {
            Inner = inner ?? LS.DocIdSetIterator.GetEmpty();
        }

        public int NextDoc()
        {
            return Inner.NextDoc();
        }

        public int DocID()
        {
            return Inner.DocID;
        }
    }

    public class DocIdSet
    {
        private readonly LS.DocIdSet set;

        internal DocIdSet(LS.DocIdSet set)
        {
            this.set = set;
        }

        /// <summary>4.8 gives null for a set with no documents; that is an empty iterator here.</summary>
        public DocIdSetIterator Iterator()
        {
            return new DocIdSetIterator(set == null ? null : set.GetIterator());
        }
    }

    public abstract class Filter
    {
        private readonly LS.Filter filter;

        internal Filter(LS.Filter filter)
        {
            this.filter = filter;
        }

        public DocIdSet GetDocIdSet(IndexReader reader)
        {
            return new DocIdSet(filter.GetDocIdSet(reader.Atomic.AtomicContext, reader.Atomic.LiveDocs));
        }
    }

    public class QueryWrapperFilter : Filter
    {
        public QueryWrapperFilter(Query query) : base(new LS.QueryWrapperFilter(query.Inner))
        { }
    }

    public class NumericRangeFilter : Filter
    {
        private NumericRangeFilter(LS.Filter filter) : base(filter)
        { }

        public static NumericRangeFilter NewIntRange(string field, int? min, int? max, bool minInclusive, bool maxInclusive)
        {
            return new NumericRangeFilter(LS.NumericRangeFilter.NewInt32Range(field, min, max, minInclusive, maxInclusive));
        }

        public static NumericRangeFilter NewFloatRange(string field, int precisionStep, float? min, float? max, bool minInclusive, bool maxInclusive)
        {
            return new NumericRangeFilter(LS.NumericRangeFilter.NewSingleRange(field, precisionStep, min, max, minInclusive, maxInclusive));
        }
    }
}
