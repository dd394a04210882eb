using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Application;
using BRASATEC.Data.Conjoint;
using Prism.Mvvm;

namespace BRASATEC.Desktop.Wpf.AltSpecRules
{
    /// <summary>
    /// Edits the alternative-specific rules of an exercise. The editable rules are added, removed
    /// or replaced in Rules; the read-only rules are checked together with them but never saved.
    /// ErrorText holds what keeps the rules from being saved, and ToModel writes the editable
    /// rules back.
    /// </summary>
    public class AltSpecRulesViewModel : BindableBase
    {
        private IAttributeInfo _attributeinfo;
        private Action _isdirtychanged;
        private bool _isdirty;
        private string _errortext = string.Empty;

        private AltSpecRulesViewModel()
        {
        }

        /// <summary>
        /// Either rule info may be null, for no rules. isdirtychanged is called whenever IsDirty
        /// is set. The members here ask the user nothing, so userinteraction is not used.
        /// </summary>
        public static AltSpecRulesViewModel Create(IAlternativeSpecificRuleInfo readonlyruleinfo, IAlternativeSpecificRuleInfo ruleinfo, IAttributeInfo attributeinfo, IUserInteraction userinteraction, Action isdirtychanged)
        {
            var vm = new AltSpecRulesViewModel
            {
                _attributeinfo = attributeinfo,
                _isdirtychanged = isdirtychanged,
                ReadOnlyRules = readonlyruleinfo?.ToList() ?? new List<AlternativeSpecificRule>(),
                Rules = new ObservableCollection<AlternativeSpecificRule>(ruleinfo ?? Enumerable.Empty<AlternativeSpecificRule>())
            };

            vm.Rules.CollectionChanged += (sender, e) =>
            {
                vm.Validate();
                vm.IsDirty = true;
            };
            vm.Validate();

            return vm;
        }

        public IReadOnlyList<AlternativeSpecificRule> ReadOnlyRules { get; private set; }

        public ObservableCollection<AlternativeSpecificRule> Rules { get; private set; }

        public bool IsDirty
        {
            get { return _isdirty; }
            private set
            {
                _isdirty = value;
                RaisePropertyChanged(nameof(IsDirty));
                _isdirtychanged?.Invoke();
            }
        }

        /// <summary>
        /// Empty when the rules can be saved.
        /// </summary>
        public string ErrorText
        {
            get { return _errortext; }
            private set { SetProperty(ref _errortext, value); }
        }

        /// <summary>
        /// Replaces the rules of ruleinfo with the editable rules, in their order.
        /// </summary>
        public void ToModel(IAlternativeSpecificRuleInfo ruleinfo)
        {
            while (ruleinfo.Count > 0)
            {
                ruleinfo.RemoveRule(0);
            }

            foreach (var rule in Rules)
            {
                ruleinfo.AddRule(rule);
            }
        }

        /// <summary>
        /// Rules number attributes and levels from 1. Every attribute and primary level a rule
        /// names has to be in the attribute table, and no attribute may, through the rules, be
        /// conditional on itself, which the simulations cannot order.
        /// </summary>
        private void Validate()
        {
            var rules = ReadOnlyRules.Concat(Rules).ToList();

            foreach (var rule in rules)
            {
                if (!IsAttribute(rule.PrimaryAttribute)
                    || rule.ConditionalAttsByLevel.Keys.Any(l => l < 1 || l > _attributeinfo.GetAttributeLevelCount(rule.PrimaryAttribute - 1))
                    || rule.ConditionalAttsByLevel.Values.Any(c => !c.All(IsAttribute)))
                {
                    ErrorText = "An alternative-specific rule names an attribute or level that is not in the attribute table.";
                    return;
                }
            }

            // Attributes that are conditional on none of the attributes left are taken away until
            // none can be; those left are on a cycle.
            var conditionals = rules.SelectMany(r => r.ConditionalAttsByLevel.Values.SelectMany(c => c).Select(c => new { r.PrimaryAttribute, Conditional = c })).ToList();
            var left = conditionals.Select(x => x.PrimaryAttribute).Concat(conditionals.Select(x => x.Conditional)).Distinct().ToList();
            List<int> free;
            do
            {
                free = left.Where(a => !conditionals.Any(x => x.Conditional == a && left.Contains(x.PrimaryAttribute))).ToList();
                left = left.Except(free).ToList();
            } while (free.Any());

            if (left.Any())
            {
                ErrorText = $"The alternative-specific rules make attribute '{_attributeinfo.GetAttributeLabel(left.First() - 1)}' conditional on itself.";
                return;
            }

            ErrorText = string.Empty;
        }

        private bool IsAttribute(int attribute)
        {
            return attribute >= 1 && attribute <= _attributeinfo.AttributeCount;
        }
    }
}
