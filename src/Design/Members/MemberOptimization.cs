/*
 * Searches candidate sections for ones under which every given member passes its design checks.
 * Sections come from the search parameters, sorted by ascending area. Each section is tried by
 * checking the members one at a time, stopping at the first failing member. Optimize returns the
 * smallest-area passing sections up to a limit, or the single smallest one (null if none pass),
 * while CheckAll returns a result for every section. All checks share the same parameters forced
 * to check-to-failure level, the same progress reporter and the same cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Members.Results;
using IXRARIX.Data.Shapes;

namespace IXRARIX.Design.Members
{
	public class MemberOptimization
	{
		private readonly ImmutableList<ISection>  mSections;
		private readonly ImmutableList<DesignMember> mMembers;
		private readonly DesignParameters         mParameters;
		private readonly TaskProgress             mProgress;
		private readonly CancellationToken        mCancel;

		public static IReadOnlyList<OptimizationResult> Optimize(ISectionSearchParameters sections,
		                                                         IEnumerable<DesignMember> members,
		                                                         DesignParameters            parameters,
		                                                         int maxOptions,
		                                                         TaskProgress             progress,
		                                                         CancellationToken        cancel)
		{
			Debugging.AssertCondition(maxOptions > 0, "max options must be positive in Optimize");
			// FindMany is lazy, so Take stops the search after maxOptions passing sections instead
			// of checking every section.
			return new MemberOptimization(sections, members, parameters, progress, cancel).FindMany().Take(maxOptions)
			                                                                               .ToList();
		}

		public static OptimizationResult Optimize(ISectionSearchParameters sections,
		                                          IEnumerable<DesignMember> members,
		                                          DesignParameters            parameters,
		                                          TaskProgress             progress,
		                                          CancellationToken        cancel)
		{
			// Yields null when no section passes.
			return Optimize(sections, members, parameters, 1, progress, cancel).FirstOrDefault();
		}

		public static OptimizationResult Optimize(ISectionSearchParameters sections,
		                                          DesignMember member,
		                                          DesignParameters        parameters,
		                                          TaskProgress         progress,
		                                          CancellationToken    cancel)
		{
			return Optimize(sections, MoreLinq.SequenceOne(member), parameters, progress, cancel);
		}

		public static IReadOnlyList<OptimizationResult> CheckAll(ISectionSearchParameters sections,
		                                                         IEnumerable<DesignMember> members,
		                                                         DesignParameters            parameters,
		                                                         TaskProgress             progress,
		                                                         CancellationToken        cancel)
		{
			return new MemberOptimization(sections, members, parameters, progress, cancel).TryAll().ToList();
		}

		private MemberOptimization(ISectionSearchParameters sections,
		                           IEnumerable<DesignMember> members,
		                           DesignParameters            parameters,
		                           TaskProgress             progress,
		                           CancellationToken        cancel)
		{
			Debugging.AssertObject(sections, $"{nameof(sections)} sent to {nameof(MemberOptimization)}");
			Debugging.AssertObject(members, $"{nameof(members)} sent to {nameof(MemberOptimization)}");
			Debugging.AssertCondition(members.Any(), $"empty {nameof(members)} sent to {nameof(MemberOptimization)}");
			Debugging.AssertObject(parameters, $"{nameof(parameters)} sent to {nameof(MemberOptimization)}");
			Debugging.AssertObject(progress, $"{nameof(progress)} sent to {nameof(MemberOptimization)}");
			Debugging.AssertObject(cancel, $"{nameof(cancel)} sent to {nameof(MemberOptimization)}");
			// Sorting by area here lets FindMany's index arithmetic and the first-pass search
			// return the smallest passing sections first.
			mSections   = sections.Options(progress, cancel).OrderBy(s => s.Area).ToImmutableList();
			mMembers    = members.ToImmutableList();
			mParameters = parameters.WithLevel(CheckLevel.ToFailure);
			mProgress   = progress;
			mCancel     = cancel;
		}

		private IEnumerable<OptimizationResult> FindMany()
		{
			// Each round searches only the sections after the last one found. With sections A, B,
			// C, D, if B passes first, skip becomes 2 and the next search starts at C. The loop
			// ends when a search finds no passing section.
			for (int skip = 0; Find(mSections.Skip(skip)) is var result && result != null;
			     skip = mSections.IndexOf(result.Section) + 1)
				yield return result;
		}

		private OptimizationResult Find(IEnumerable<ISection> sections)
			=> Try(sections).FirstOrDefault(r => !Failed(r.Unity));

		private IEnumerable<OptimizationResult> TryAll() => Try(mSections);

		private IEnumerable<OptimizationResult> Try(IEnumerable<ISection> sections)
			=> sections.OrderBy(section => section.Area).Select(section => CheckToFailure(section));

		private OptimizationResult CheckToFailure(ISection section)
			=> Check(section).TakeUntilInclusive(check => Failed(check.WorstUnity))
			                 .ToImmutableList().Map(checks => new OptimizationResult(section, checks));

		private IEnumerable<MemberCheck> Check(ISection section)
		{
			// Tee reports progress naming the section as the member sequence is enumerated.
			return mMembers.Tee(() => UpdateProgress(section)).Select(member => Check(member, section));
		}

		private MemberCheck Check(DesignMember member, ISection section)
		{
			// Tested once per member, so cancellation takes effect between member checks.
			mCancel.ThrowIfCancellationRequested();
			// The member's stored analysis results are scaled from its current section to the
			// candidate section before checking.
			var results = member.AnalysisResults.Select(md => md.WithDeflectionScales(member.Section, section));
			return MemberChecker.Check(member.WithSection(section).WithResults(results), mParameters, mCancel);
		}

		/// <summary>
		/// Only a strictly greater unity fails: with a limit of 1.0, a unity of exactly 1.0 passes
		/// and 1.01 fails.
		/// </summary>
		private bool Failed(double unity) => unity > mParameters.UnitySuccessLimit;

		private void UpdateProgress(ISection section)
			=> mProgress.ReportProgress($"Trying {section.SectionName}", 0d, true);
	}
}
