/*
 * Shared contracts for geometry sides, key-token parsing, layout sources and measure objects, plus
 * the Unicode enum of code points for digits, letters, operators, Greek letters, arrows and
 * symbols. Layout sources hand their container and parts to layout as Layoutable lists and receive
 * invalidation reasons through onInvalidate.
 */
using System.Collections.Generic;

namespace FXCore
{
    public interface Sides
    {
        double left { get; }
        double top { get; }
        double right { get; }
        double bottom { get; }

        double leftRight { get; }
        double topBottom { get; }

        Position offset { get; }
    }

    public interface Parseable
    {
        Parseable thisParseable { get; }

        /// <summary>
        /// The one-to-four argument overloads take TokenKey values, while the list overload takes
        /// Key values, so the two forms are not interchangeable.
        /// </summary>
        bool isKeyTokenOf(TokenKey key);

        bool isKeyTokenOf(TokenKey key1, TokenKey key2);

        bool isKeyTokenOf(TokenKey key1, TokenKey key2, TokenKey key3);

        bool isKeyTokenOf(TokenKey key1, TokenKey key2, TokenKey key3, TokenKey key4);

        bool isKeyTokenOf(List<Key> keys);
    }

    public interface TLayoutableSource
    {
        Layoutable layoutable { get; }
        Layoutable getContainer();

        List<Layoutable> getParts();
        List<Layoutable> getAutoPositionParts();
        List<Layoutable> getAutoPositionMeasureParts();

        void onInvalidate(Layout.InvalidReason reason);
        bool isNested { get; }
    };

    /// <summary>
    /// The struct constraint makes M? a Nullable&lt;M&gt;, so getMeasure can return null, while
    /// measure and nullValue return a plain M.
    /// </summary>
    public interface TMeasureObject<M> where M : struct
    {
        M nullValue { get; }
        M? getMeasure(Layout.Context context, Layoutable layoutable);
        M measure(Layout.Context context, Layoutable layoutable);
    }

    public enum Unicode
    {
        // numbers 0-9
        undefined = 0,

        /// <summary>
        /// Only the ends of each digit and letter range are named. A character in between has no
        /// member and must be tested by range, e.g. '5' = 53 lies within _0 = 48 and _9 = 57.
        /// </summary>
        _0 = 48, // 'c0'
        _9 = 57, // 'c9'

        // alphabets 

        // a-z lower alphabet
        a = 97, // 'c97'
        z = 122, // 'c122'

        // A-Z capital alphabet
        A = 65, // 'c65'
        Z = 90, // 'c90'

        // operators

        f = 402, // 'c402'

		plus = 43, // 'c43'
		minus = 0x2212, // 'c8722'	
        multiply = 0xd7, // 'c215'
        divide = 0xf7, // 'c247'

		plus_minus = 177,

        sqrt = 0x221a, // 'c8730'

        integral = 0x222b, // 'c8747'
        integralTop = 0x2320, // 'c8992'
        integralBottom = 0x2321, // 'c8993'

        equal = 0x3d, // 'c61'
        not_equal = 0x2260, // 'c8800'
        approximate_equal = 8776,
		identical = 8801,
        /// <summary>
        /// This shares 10149 with dingBatsRoundArrow. Equal enum values are one value at run time,
        /// so ToString may give either name and a switch cannot list both as cases.
        /// </summary>
        eqivDeriveTo = 10149,
        greater = 0x3e, // 'c62'
        greater_equal = 0x2265, // 'c8805'
        less = 0x3c, // 'c60'
        less_equal = 0x2264, // 'c8804'

        // alpha
        alpha = 0x3b1, //'c945'
        beta = 0x3b2, //'c946'
        gamma = 0x3b3, //'c947'
        delta = 0x3b4, //'c948'
        epsilon = 0x3b5, //'c949'
        eta = 0x3b7, //'c951'
        theta = 0x3b8, //'c952'
        lamda = 0x3bb, //'c955'
        mu = 0x3bc, //'c956'
        nu = 0x3bd, //'c957'
        pi = 0x3c0, //'c960'
        rho = 0x3c1, //'c961'
        phi = 0x3c6, //'c966'
        omega = 0x3c9, //'c969'

        infinity = 0x221e, // 'c8734'

        parenthesis_left = 0x28, // 'c40'
        parenthesis_right = 0x29, // 'c41'

        arrow_left = 0x2190, // 'c8592'
        arrow_up = 0x2191, // 'c8593'
        arrow_right = 0x2192, // 'c8594'
        arrow_down = 0x2193, // 'c8595'
        arrow_left_right = 0x2194, // 'c8596'

        arrow_up_down = 0x2195, // 'c8597'

        empty_set = 0xd8, // 'c216'

        dot_above = 0x2d9, // 'c729'
        ring_above = 0x2da, // 'c730'

        prime = 0x2032, // 'c8242'
        double_prime = 0x2033, // 'c8243'

        /// <summary>
        /// This equals arrow_right (0x2192 = 8594), so the same duplicate-value rule applies to
        /// these two.
        /// </summary>
        approach = 8594, // arrow-start

        // misc
        dot = 0x2e, // 'c46'

        comma = 0x2c, // 'c44'

        cdot = 0x00b7, // '183'

        openBullet = 8728, // tokBullet

        absLeft = 42767,
        absRight = 42762,

        dingBatsCdot = 9899,
        dingBatsPencil = 9999,
        dingBatsPencilLowerRight = 9998,
        dingBatsNewLine = 8618,
        dingBatsStar = 9733,
        dingBatsRoundArrow = 10149,
        bullet = 0x2022,
        smallSquare = 0x25aa,

        /// <summary>
        /// This shares 0x25fe with filledMediumSmallBox, and smallSquare shares 0x25AA with
        /// filledSmallBox.
        /// </summary>
        thickBox = 0x25fe,
        rightHeadTriangle = 0x2023,
        hollowBox = 0x25a1,
        hollowRoundBox = 0x25a2,
        hollowBoxContainBox = 0x25a3,
        filledMediumBox = 0x25FC,
        hollowMediumBox = 0x25FB,
        filledMediumSmallBox = 0x25fe,
        hollowMediumSmallBox = 0x25fD,
        filledSmallBox = 0x25AA,
        hollowSmallBox = 0x25AB,
    }
}
