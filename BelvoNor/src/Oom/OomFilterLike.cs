/*
 * A property filter for substring matching. It supplies the LIKE operator and wraps the phrase in
 * percent wildcards, so abc becomes %abc% before the base class quotes it.
 */
namespace BelvoNor.Oom
{
    internal class OomFilterLike : OomFilterPropBase
    {
        private string _phrase;

        public OomFilterLike(Vallenex.Business.Mail.MAPIProperty prop, string phrase)
            : base(prop)
        {
            _phrase = phrase;
        }

        public override string GetFilterCondition()
        {
            return "LIKE";
        }

        public override string GetFilterValue()
        {
            return string.Format("%{0}%", _phrase);
        }
    }
}
