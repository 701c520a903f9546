namespace FXCore
{
    //tag codes for each model type
    public struct DocTag
    {
	    // data tags
        public const int
		__modelContentBegin = 0x7346,
		__modelContentEnd = 0x7EAD,

		__characterBegin		= 0x5AC6, 	// 'Z'
		__characterEnd			= 0x4B3D, 	// 'K'
						
		__commandBegin 			= 0x5AB8, 	// 'Z'
		__commandEnd			= 0x7B37, 	// '{'
		__commandParamEnd 		= 0x71C3, 	// 'q'
		
		__withContextCharacter  = 0x4000,
		
        __show = 1,                         // -SSS- show (visible=>visible)
        __hide = 2,                         // -HHH- hide (visible=>invisible)
        __showEval = 0x101,                 // -EEE- show eval      
        __replaceEval = 0x102,
        __composeEval = 0x103,
        __addEval = 0x104,
		__replaceEvalSelf = 0x105,
		__addChildEvalAfter = 0x106,
		__addChildEvalBefore = 0x107,
		__moveChildEvalAfter = 0x108,
		__moveChildEvalBefore = 0x109,
		__removeChilds = 0x10A,
		__moveChildFront = 0x10B,
		__moveChildBack = 0x10C,
		__dimoutEval = 0x10D,               // -DDD-  visible => Dimmed out
        __parallelCommand = 0x010E,
		__showEvalMark = 0x0110,
		__hideEvalMark = 0x0111,
		__showEvalGuideLine = 0x0120,
		__hideEvalGuideLine = 0x0121,
		
		__markerUnderline = 0x100,
        __markerFrame  = 0x200,
        __markerTopCheck = 0x300,
        __markerRippleUnderline = 0x400,
        __markerPaintOver = 0x500,
        __markerCross = 0x600,
        __markerSlash = 0x700,
		
		__guideFromAuto 	= 0x000,
		__guideFromTop 		= 0x100,
		__guideFromRight 	= 0x200,
		__guideFromLeft 	= 0x300,
		__guideFromBottom 	= 0x400,
		__guideFromLeftTop 	= 0x500,
		__guideFromRightTop = 0x600,
		__guideFromLeftBottom  = 0x700,
		__guideFromRightBottom = 0x800,
		
		__guideToAuto 	= 0x000,
		__guideToTop 		= 0x001,
		__guideToRight 		= 0x002,
		__guideToLeft 		= 0x003,
		__guideToBottom 	= 0x004,
		__guideToLeftTop 	= 0x005,
		__guideToRightTop   = 0x006,
		__guideToLeftBottom = 0x007,
		__guideToRightBottom= 0x008 ,
		
		__setEvalFocus 		= 0x130,
		__addEvalFocus 		= 0x131,
		__clearEvalFocus	= 0x132,
		__clearAllEvalFocus	= 0x133,
		__transferEvalFocus	= 0x134,
		
		__showNote			= 0x13A,
		__hideNote			= 0x13B,
		
		__showPenTip		= 0x140,
		__hidePenTip		= 0x141,
		
		__showWholeMarker	= 0x148,
		__showSideMarker	= 0x149,
		__showGroupMarker	= 0x14A,
		__hideMarker		= 0x14B,
		__removeMarker		= 0x14C,
		
		__pause				= 0x150,
		
        __beginDerivation = 0x160,
        __endDerivation = 0x161,
		
        // model type tags
        __modelBegin = 0x5500,
        __modelEnd = 0x333A,
        __modelRefBegin = 0x1588,           // model reference beginning tag
        __modelRefEnd = 0x5445,             // model reference ending tag
        __docObjectBegin = 0x4D69,	        // object under <content></content>
        __docObjectEnd = 0x39F6,            
        __evalModelBegin = 0x7A39,          // evaluatable model beginning tag
        __evalModelEnd = 0x7A80,            // evaluatable model ending tag		
		__evalBegin = 0x369C,
		__evalEnd = 0x6396,
		__shapeBegin = 0x3DE5,
		__shapeEnd = 0x1705,
		
		__keyBegin = 0x6993,
		__keyEnd = 0x7804,
		
		__titleBegin = 0x678D,
		__titleEnd = 0x753F,

		__textBegin = 0x66BD,
		__textEnd = 0x777F,

		__editExpressionBegin = 0x675A,
		__editExpressionEnd = 0x7230,

		__symbolBegin = 0x66CD,
		__symbolDingBatsCdot = 16,
		__symbolDingBatsPencil = 17,
		__symbolDingBatsPencilLowerRight = 18,
		__symbolDingBatsNewLine = 19,
		__symbolDingBatsStar = 20,
		__symbolDingBatsRoundArrow = 21,
		__symbolEnd = 0x77CF,
				
		__dependencyBegin = 0x5AAB,
		__dependencyEnd = 0x584F,

		__createOther = 0,
		__createClone = 1,
		__createCompose = 2,
		
		__dependencyOther = 0,
		__dependencyCopySource = 1,
		__dependencyRemoveCopySource = 2,
		__dependencyMergeSource = 3,
		__dependencySplitSource = 4,

		__dependencyPartAll = 0,
		__dependencyPartFunctor = 1,
		__dependencyPartPrefixOperator = 2,
		
		__evalTagBegin = 0x663B,
		__evalTagEnd = 0x663F,
		
		__evalTagEditable = 0x6711,
		__evalTagCurlyBlockOr = 0x6712,
		__evalTagCurlyBlock = 0x6714,
		
		__evalTagArg0 = 0x6D20, 	//'A'
		__evalTagArg1 = 0x6D21, 	//'B'	
		__evalTagArg2 = 0x6D22, 	//'C'
		__evalTagArg3 = 0x6D23, 	//'D'
		__evalTagArg4 = 0x6D24, 	//'E'
		__evalTagArg5 = 0x6D25, 	//'F'
		__evalTagArg6 = 0x6D26, 	//'G'
		__evalTagArg7 = 0x6D27, 	//'H'
		__evalTagArg8 = 0x6D28, 	//'I'
		__evalTagArg9 = 0x6D29, 	//'J'
		__evalTagArg10 = 0x6D2A, 	//'K'
		__evalTagArg11 = 0x6D2B, 	//'L'
		__evalTagArg12 = 0x6D2C, 	//'M'
		__evalTagArg13 = 0x6D2D, 	//'N'
		__evalTagArg14 = 0x6D2E, 	//'O'
		__evalTagArg15 = 0x6D2F, 	//'P'
		__evalTagArg16 = 0x6D30, 	//'Q'
		__evalTagArg17 = 0x6D31, 	//'R'
		__evalTagArg18 = 0x6D32, 	//'S'
		__evalTagArg19 = 0x6D33, 	//'T'
		__evalTagArg20 = 0x6D34, 	//'U'
		__evalTagArg21 = 0x6D35, 	//'V'
		__evalTagArg22 = 0x6D36, 	//'W'
		__evalTagArg23 = 0x6D37, 	//'X'
		__evalTagArg24 = 0x6D38, 	//'Y'
		__evalTagArg25 = 0x6D39, 	//'Z'
		__evalTagArg26 = 0x6D3A, 	//'q'	
		__evalTagArg27 = 0x6D3B, 	//'r'
		__evalTagArg28 = 0x6D3C, 	//'s'
		__evalTagArg29 = 0x6D3D, 	//'t'
		__evalTagArg30 = 0x6D3E, 	//'u'
		__evalTagArg31 = 0x6D3F, 	//'v'
		__evalTagArg32 = 0x6D40, 	//'w'
		__evalTagArg33 = 0x6D41, 	//'x'
		__evalTagArg34 = 0x6D42, 	//'y'
		__evalTagArg35 = 0x6D43, 	//'z'
		
		// shapes
        __modelStaticText = 0x7010,             // unsplittable constant text
        __modelBox = 0x7011,
        __modelBoxWithBackground = 0x7012,
        __modelStaticSymbol  = 0x7013,		
		
		// model composers
        __modelHorizontalComposer = 0x7040,			//HHHHHH
        __modelVerticalComposer = 0x7041,				//VVVVVV
        __modelGroupVerticalComposer = 0x7042,		//GGGGGG
		__modelFlowBlockComposer = 0x7043,			//FFFFFF
		
		__modelCanvas = 0x7070,							//CCCCCC

        // document block models
        __docBlock = 0x5010,                        // aggregate of paragraphs and decorated-sub-blocks,
		__docBlockStyled = 0x5011,
        __docParagraph = 0x5013,
        __docDecoratedBlock = 0x5014,               // single decorated Block, 
        __docInlineText = 0x5020,
        __docInlineExpression = 0x5021,				// EvalContext in inline texts
        __docBlockExpression = 0x5022,              // single paragraphed EvalModel
        __docExpressionFrame = 0x5023,
        __docStaticExpression = 0x5024,
        __docDerivation = 0x5030,
        __equivDerivation = 0x5031,
        __titledDerivation = 0x5032,
        __multiDerivation = 0x5033,
        __docNarration = 0x5034,

        // document object models
        __docMain = 0x5040,                         // content
        __docChapter = 0x5041, 
        __docSection = 0x5042,
        __docProblemSet = 0x5043,
        __docProblem = 0x5044,
		
        // content object models
        __docProblemText = 0x5060,
        __docProblemTemplate = 0x5061,
        __docProblemEditTemplate = 0x5062,          // HTML
        __docProblemTypeSimplify = 0x1100,
		__docProblemTypeSimplifyExpand = 0x1101,
		__docProblemTypeSimplifyDivide = 0x1102,
		__docProblemTypeSimplifyLimit = 0x1108,
		__docProblemTypeSimplifyDifferentiate = 0x1109,
		__docProblemTypeSimplifyIntegrate = 0x110A,
        __docProblemTypeCompute = 0x1200,
        __docProblemTypeFactorize = 0x1300,
        __docProblemTypeEquation = 0x1400,
        __docProblemTypeInequality = 0x1500,
        __docProblemTypeMultiEquation = 0x1600,
        __docProblemTypeGraph = 0x1700,
        __docProblemTypeGeneralSolve = 0x1800,
		__docProblemTypeEvaluate = 0x1A00,
		
        __docErrorMessage = 0x5070,

		__pathShape = 0x6010,

        // eval models
        __evalVariable = 0x1100,
        __evalVariableText = 0x1101,		// EvalContext in costomized text Variable
        
		__variableTypeNumber = 0x7700,
		__variableTypeFunction = 0x7701,
		__variableTypeMatrix = 0x7702,
		__variableTypeArray = 0x7703,		// list spec
		__variableTypeComplex = 0x7704,
		
		__evalNumber = 0x1200,
		__evalDecimal = 0x12F0,
		
		__evalFunctor = 0x1300,				// root operators go here
        __evalRef = 0x1400,                 // 0x14*
        __evalFloat = 0x1500,
        __evalWord = 0x1900,
		
        __sum = 0x3001,                     // ∑
        __product = __sum + 1,              // ∏
        __fraction = __sum + 2,             // ½
        __power = __sum + 3,                // square
        __sqrt = __sum + 4,
        __sin = __sum + 5,
        __cos = __sum + 6,
        __tan = __sum + 7,
        __sec = __sum + 8,
        __csc = __sum + 9,
        __cot = __sum + 10,
        __absolute = __sum + 11,            // abs
        __floor = __sum + 12,				// []
        __log = __sum + 13,                 // common log
        __ln = __sum + 14,                  // natural log
        __lim = __sum + 16,
        __differential = __sum + 17,        // dy/dx
        __integral = __sum + 18,            // int
        __dintegral = __sum + 19,           // int
        __dintegralInterval = __sum + 20,   // intk
        __multiply = __sum + 21,            // ‧
        __divide = __sum + 22,
        
        __equality = __sum + 31,
        __lessThan = __sum + 32,
        __greaterThan = __sum + 33,
        __lessThanEqual = __sum + 34,
        __greaterThanEqual = __sum + 35,
        __notEqual = __sum + 36,
        __deriveTo = __sum  + 37,			// d/dxM
        __deriveFrom = __sum  + 38,			// ddxd
        __equivalent = __sum  + 39,			// =>
        __approximate = __sum  + 40,		// =~
        __and = __sum + 41,					// and
        __or = __sum + 42,					// or
        
        __approach = __sum + 47,			// ->
        __arcsin = __sum + 48,              // arcsin
        __arccos = __sum + 49,              // arccos
        __arctan = __sum + 50,              // arctan
        __root = __sum + 57,				// rt
		__logn = __sum + 58,				// log

        __alternative = __sum + 63,         // A|B  
        __range = __sum + 64,                // A=>(B|M|(B|M))
        __list = __sum + 65,				// (M,M,..)
		__tuple = __sum + 66,				// M=>(M,M,..)
		__conditionalEval = __sum + 67,		// {e1,e2,p}   {e1 | p}   {e}
		
		__delta = __sum + 68,				// delta

		__phaseWords = __sum + 69,			// {&tokens}
		
		__functionApply = __sum + 70,
		__functionDiff = __sum + 71,	//d
		__functionDoubleDiff = __sum + 72,	//dd
		__functionInverse = __sum + 73,	//¯¹
		__functionScale = __sum + 74,	//*
		__functionCompose = __sum + 75,	//©
		__functionAdd = __sum + 76,	//+
		__functionProduct = __sum + 77,	//·
		__functionDivide = __sum + 78,	//÷

		__coordinate	= __sum + 79,
		
		__approximateValue = __sum + 95,
		__approximateValueGreater = __sum + 96,
		__approximateValueLesser = __sum + 97,
        __differentialPrime = __sum + 101, //'
        __doubleDifferentialPrime = __sum + 102, //''
		__matrixComposer = __sum + 127,
		__matrixAdd = __sum + 128,   		//+
		__matrixProduct = __sum + 129,		//·
		__matrixScale = __sum + 130,		//*
		__matrixPower = __sum + 131,    	//^
		__matrixInverse = __sum + 132,		//¯¹
		__matrixDeterminant = __sum + 133,	
		
		__gcf = __sum + 143,					// 최대공약수
		__lcm = __sum + 144,					// 최소공배수

		__functionDomain = __sum + 159,
		__functionRange = __sum + 160,
		
        // phrases
        // text display phrases
        __functionPhrase = 0x30AA,
        __phraseFunctorIdBegin = 0x30AB,
        __phraseFunctorIdEnd = 0x30AC,

        // commands
        __commandDerive = 0x30B0,

		// Style Tags
		__styleDef = 0x6000,
		__styleEnd = 0x60F0,
		__colorDef = 0x6001,
		__lineThicknessDef = 	0x6002,
		__lineStyleDef = 0x603F,
		__lineStyleNormal = 0x6030,
		__lineStyleDot 	= 0x6031,
		__lineStyleDash = 0x6032,
		
		__positionDef = 0x6070,
		__pathDef = 0x6200,
		__pathEnd = 0x62F0,
		
		__pointDef = 0x6100,
		__controlPointDef = 0x6102,
		__quadControlPointDef = 0x6103,
		
		__flexPathDef = 0x6A00,
		__flexPathEnd = 0x6AF0,
		
		
		__positionRefLeftTop = 0x00,
		__positionRefRightTop = 0x100,
		__positionRefLeftBottom = 0x200,
		__positionRefRightBottom = 0x300,
		__sizeMeasurePixel = 0x00,
		__sizeMeasureWidthPixel = 0x01,
		__sizeMeasurePixelHeight = 0x02,
		__sizeMeasureWidthHeight = 0x03,

		__sizeDef = 0x6300,
		
		__paddingDef = 0x6400,
		__paddingMeasurePixel = 0x6401,
		__paddingMeasureFont = 0x6402,

		__widthBoundDef  = 0x6500,
		
		// text styles
		__textSpecBegin = 0x6600,
		__textSpecEnd = 0x66FF,
		
		__textStyleBegin = 0x6700,
		__textStyleEnd = 0x67FF,
		__typeFaceDef = 0x6710,
		__typeFaceTimes = 0x6711,
		__typeFaceGeorgia = 0x6712,
		__typeFaceHelvetica = 0x6713,
		__typeFacePalatino = 0x6714,
		__typeFaceChalkboard = 0x6715,
		__typeFaceFutura = 0x6716,
		__typeFaceDingbats = 0x6717,
		
		__typeStyleDef = 0x6720,
		__typeStyleNormal = 0x6721,
		__typeStyleBold = 0x6722,
		__typeStyleItalic = 0x6723,
		__typeStyleBoldItalic = 0x6724,
		
		__typeSizeDef = 0x6730,
		__typeSizeDefaultDef = 0x6731,
		__typeSizeProblemTextDef = 0x6732,
		__typeSizeProblemTextEditorDef = 0x6733,
		__typeSizeProblemTextPreviewDef = 0x6734,
		__typeSizeProblemTextSolutionDef = 0x6735,
		__typeSizeCanvasTextDef = 0x6736,
		
		__alignStyleBegin = 0x6770,
		__alignStyleEnd = 0x677F,
		
		__alignStyleLeft = 0x6771,
		__alignStyleRight = 0x6772,
		__alignStyleCenter = 0x6773,
		
		__overflowAlignStyleBegin = 0x6780,
		__overflowAlignStyleEnd = 0x678F,
		
		__overflowAlignStyleLeftTop = 0x6781,
		__overflowAlignStyleLeftBottom = 0x6782,
		__overflowAlignStyleRightTop = 0x6783,
		__overflowAlignStyleRightBottom = 0x6784,
		
		__backgroundStyleBegin = 0x6790,
		__backgroundStyleEnd = 0x679F,
		
		__borderStyleBegin = 0x67A0,
		__borderStyleEnd = 0x67AF,
		
		__borderThicknessDef = 0x67A1,
		__borderColorDef = 0x67A2,
		
		__cornerStyleBegin = 0x67B0,
		__cornerStyleEnd = 0x67BF,
		
		__shadowStyleBegin = 0x67C0,
		__shadowStyleEnd = 0x67CF,
		__shadowRadiusDef = 0x67C1,
		__shadowOffsetDef = 0x67C2,
		__shadowColorDef = 0x67C3,
		__shadowOpacityDef = 0x67C4,
						
		__modelTagDef = 0x6830,
		__modelTagGlobalContext = 0x6831,
		__modelTagGlobalCanvas= __modelTagGlobalContext+1,
		__modelTagProblemText = __modelTagGlobalContext+2,
		__modelTagDecorationContent = __modelTagGlobalContext+4,
		__modelTagDecorationBackground = __modelTagGlobalContext+5,
		__modelTagBlockTitle = __modelTagGlobalContext+9,
		
		__modelTagDerivationExpandable = __modelTagGlobalContext+15,
		__modelTagDerivationShrinked = __modelTagDerivationExpandable+1,
		__modelTagDerivationShrinkAll = __modelTagDerivationExpandable+2,
		__modelTagBlockLeftBracketBar = __modelTagDerivationExpandable+4,
		__modelTagBlockLeftThinBar = __modelTagDerivationExpandable+5,
		__modelTagBlockLeftThickBar = __modelTagDerivationExpandable+6,
		__modelTagBlockLeftDashBar = __modelTagDerivationExpandable+7,		
		
		__modelTagDerivationLeftBracketBar = __modelTagDerivationExpandable+10,
		__modelTagDerivationLeftThinBar = __modelTagDerivationExpandable+11,
		__modelTagDerivationLeftThickBar = __modelTagDerivationExpandable+12,
		__modelTagDerivationLeftDashBar = __modelTagDerivationExpandable+13,
				
		__modelTagNumberHeader = __modelTagDerivationExpandable+16,
		__modelTagAlphabetHeader = __modelTagDerivationExpandable+17,
		__modelTagCapitalHeader = __modelTagDerivationExpandable+18,
		__modelTagBulletHeader = __modelTagDerivationExpandable+19,
		__modelTagBoxHeader = __modelTagDerivationExpandable+20,
		__modelTagTriangleHeader = __modelTagDerivationExpandable+21,
		
		
		__modelTagFlowBlockDualColumn = __modelTagDerivationExpandable+33,
		__modelTagFlowBlockQuadColumn = __modelTagDerivationExpandable+34,
		__modelTagFlowBlockUniDualColumn = __modelTagDerivationExpandable+35,
		__modelTagFlowBlockDualQuadColumn = __modelTagDerivationExpandable+36,
		
		__modelTagFocusable = __modelTagDerivationExpandable+48,
		__modelTagEditText = __modelTagDerivationExpandable+49,
		
		__modelTagEnd = 0x683F,

		__contentTagDef = 0x68A0,
		__contentTagMainProblemSolution = 0x68A1,
		__contentTagProblemText = 0x68A2,
		__contentTagSolverErrorMessage = 0x68A3,
		__contentTagMainProblemAnswer 	= 0x68A4,
		__contentTagEnd = 0x68AF,
		
	    __sequenceDef = 0x7000,
	    __sequenceEnd = 0x70F0,

        __problemTextPaid = 0x7181,
        __problemSolutionEmpty = 0x7185,
        __problemSolutionError = 0x7186,
        __problemTextVarsBegin = 0x7190,
        __problemTextVarsEnd = 0x7171,
        __sectionDocOffset = 0x7235,
        __sectionDocLength = 0x72AB,

        __derivationExpression = 0x7300,
        __derivationRelational = 0x7301,
        __derivationApproach = 0x7302,
		
        __markerSideLeft = 	0x3A00,
        __markerSideTop = 	0x3A01,
        __markerSideRight = 	0x3A02,
        __markerSideBottom =	0x3A03,
        __markerSideDirect =	0x3A04,
		
		__wholeMarkerUnderline = 0x3B00,
		__wholeMarkerRippleUnderline = 0x3B01,
		__wholeMarkerFrame = 0x3B02,
		__wholeMarkerCircleFrame = 0x3B03,
		__wholeMarkerPaintOver = 0x3B04,
		__wholeMarkerCross = 0x3B05,
		__wholeMarkerSlash = 0x3B06,
		
		__sideMarkerLine = 0x3c00,
		__sideMarkerCircle = 0x3c01,
		__sideMarkerTriangle = 0x3c02,
		__sideMarkerCheck = 0x3c03,
		__sideMarkerCrossX= 0x3c04,
		__sideMarkerQuestion= 0x3c05,
		__sideMarkerExclaim= 0x3c06;
    }
}
